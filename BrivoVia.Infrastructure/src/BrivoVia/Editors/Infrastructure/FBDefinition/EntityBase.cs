/*
 * Gives entity types XML round-tripping to strings and files through one XmlSerializer per closed
 * type T, created on first use and shared by all instances of that T. Serialize and SaveToFile
 * write the current object. The static Deserialize and LoadFromFile overloads read the XML back
 * into a new T. The bool overloads turn any thrown exception into a false result, returning the
 * exception through an out parameter.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
	public class EntityBase<T>
	{

		/// <summary>
		/// This field is static inside a generic class, so each closed EntityBase&lt;T&gt; keeps
		/// its own cached serializer.
		/// </summary>
		private static XmlSerializer serializer;

		/// <summary>
		/// The ID is not written to XML, so an object that is read back gets a new Guid from the
		/// constructor instead of the one it had when saved.
		/// </summary>
		[XmlIgnore]
		public Guid ID { get; set; }

		public EntityBase()
		{
			ID = Guid.NewGuid();
		}
		
		private static XmlSerializer Serializer
		{
			get
			{
				if (serializer == null)
				{
					serializer = new XmlSerializerFactory().CreateSerializer(typeof(T));
				}
				return serializer;
			}
		}

		public virtual string Serialize()
		{
			var reader = null as StreamReader;
			var memoryStream = null as MemoryStream;
			try
			{
				memoryStream = new MemoryStream();
				var settings = new XmlWriterSettings { Indent = true };
				var xmlWriter = XmlWriter.Create(memoryStream, settings);
				// The serializer is built for typeof(T), not GetType(), so this object must be
				// serializable as a T.
				Serializer.Serialize(xmlWriter, this);

				// To read the serialized output.
				memoryStream.Seek(0, SeekOrigin.Begin);
				reader = new StreamReader(memoryStream);
				return reader.ReadToEnd();
			}
			finally
			{
				if (reader != null)
					reader.Dispose();
				if (memoryStream != null)
					memoryStream.Dispose();
			}
		}

		/// <summary>
		/// A null input makes StringReader throw. That exception ends up here, giving false with
		/// obj left as default(T).
		/// </summary>
		public static bool Deserialize(string input, out T obj, out Exception exception)
		{
			exception = null;
			obj = default(T);
			try
			{
				obj = Deserialize(input);
				return true;
			}
			catch (Exception ex)
			{
				exception = ex;
				return false;
			}
		}

		public static bool Deserialize(string input, out T obj)
		{
			Exception exception = null;
			return Deserialize(input, out obj, out exception);
		}

		public static T Deserialize(string input)
		{
			var reader = null as StringReader;
			try
			{
				reader = new StringReader(input);
				return (T)Serializer.Deserialize(XmlReader.Create(reader));
			}
			finally
			{
				if (reader != null) reader.Dispose();
			}
		}

		public static T Deserialize(Stream s)
		{
			return (T)Serializer.Deserialize(s);
		}

		public virtual bool SaveToFile(string fileName, out Exception exception)
		{
			exception = null;
			try
			{
				SaveToFile(fileName);
				return true;
			}
			catch (Exception e)
			{
				exception = e;
				return false;
			}
		}

		public virtual void SaveToFile(string fileName)
		{
			var streamWriter = null as StreamWriter;
			try
			{
				// Serializing before the file is opened means a failed serialization leaves any
				// existing file untouched. CreateText then overwrites the file, and WriteLine adds
				// a trailing newline.
				string result = Serialize();
				var file = new FileInfo(fileName);
				streamWriter = file.CreateText();
				streamWriter.WriteLine(result);
				streamWriter.Close();
			}
			finally
			{
				if (streamWriter != null)
					streamWriter.Dispose();
			}
		}

		public static bool LoadFromFile(string fileName, out T obj, out Exception exception)
		{
			exception = null;
			obj = default(T);
			try
			{
				obj = LoadFromFile(fileName);
				return true;
			}
			catch (Exception ex)
			{
				exception = ex;
				return false;
			}
		}

		public static bool LoadFromFile(string fileName, out T obj)
		{
			Exception exception = null;
			return LoadFromFile(fileName, out obj, out exception);
		}

		public static T LoadFromFile(string fileName)
		{
			var file = null as FileStream;
			var streamReader = null as StreamReader;
			try
			{
				file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				streamReader = new StreamReader(file);
				string xml = streamReader.ReadToEnd();
				streamReader.Close();
				file.Close();
				// Parsing runs only after both streams are closed, so the file is not held open
				// while the XML is turned into a T.
				return Deserialize(xml);
			}
			finally
			{
				if (file != null)
					file.Dispose();

				if (streamReader != null)
					streamReader.Dispose();
			}
		}
	}
}
