/*
 * Decides whether two AllDataTypes values may be connected, treating the pair symmetrically. Each
 * ANY_ group value maps to a helper that lists the types it accepts: ANY, its concrete members,
 * and the other groups it overlaps. A pair is accepted when either side is a group whose helper
 * accepts the other side. Only group values have cases, so two concrete types never match, not
 * even identical ones.
 */
using System;

namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
	public static class IsValidConnection
	{
		/// <summary>
		/// Example: for INT and ANY_NUM, CheckInvalidConnectors(INT, ANY_NUM) hits no case, but the
		/// reverse call succeeds through AnyNum(INT), so the pair is valid. ANY_INT and ANY_REAL
		/// fail in both directions, because neither helper lists the other.
		/// </summary>
		public static bool IsValidConnectors(AllDataTypes _source, AllDataTypes _destination)
		{
			if (!CheckInvalidConnectors(_source, _destination) && !CheckInvalidConnectors(_destination, _source))
				return false;

			return true;
		}

		/// <summary>
		/// Despite its name, this returns true when the pair is compatible. The first argument must
		/// be a group value; any other source falls through to false.
		/// </summary>
		private static bool CheckInvalidConnectors(AllDataTypes _source, AllDataTypes _destination)
		{
			try
			{
				switch (_source)
				{
					// ANY accepts every destination, including concrete types and ANY itself.
					case AllDataTypes.ANY:
						return true;

					case AllDataTypes.ANY_BIT:
						return AnyBit(_destination);

					case AllDataTypes.ANY_ELEMENTARY:
						return AnyElementary(_destination);

					case AllDataTypes.ANY_INT:
						return AnyInt(_destination);

					case AllDataTypes.ANY_MAGNITUDE:
						return AnyMangnitude(_destination);

					case AllDataTypes.ANY_NUM:
						return AnyNum(_destination);

					case AllDataTypes.ANY_REAL:
						return AnyReal(_destination);

					case AllDataTypes.ANY_STRING:
						return AnyString(_destination);

					case AllDataTypes.ANY_DATE:
						return AnyDate(_destination);
				}

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// This covers the date and time-of-day types plus the groups that contain them. TIME is
		/// not listed, so TIME and ANY_DATE do not connect.
		/// </summary>
		private static bool AnyDate(AllDataTypes _destination)
		{
			switch (_destination)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.DATE:
				case AllDataTypes.DATE_AND_TIME:
				case AllDataTypes.TIME_OF_DAY:
				case AllDataTypes.ANY_ELEMENTARY:
				case AllDataTypes.ANY_DATE:
					return true;
			}

			return false;
		}

		private static bool AnyString(AllDataTypes _destination)
		{
			switch (_destination)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.STRING:
				case AllDataTypes.WSTRING:
				case AllDataTypes.ANY_ELEMENTARY:
				case AllDataTypes.ANY_STRING:
					return true;
			}

			return false;
		}

		private static bool AnyReal(AllDataTypes _destination)
		{
			switch (_destination)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.LREAL:
				case AllDataTypes.REAL:
				case AllDataTypes.ANY_ELEMENTARY:
				case AllDataTypes.ANY_MAGNITUDE:
				case AllDataTypes.ANY_NUM:
				case AllDataTypes.ANY_REAL:
					return true;
			}

			return false;
		}

		/// <summary>
		/// The list matches AnyNum plus TIME, so a TIME port connects to ANY_MAGNITUDE but not to
		/// ANY_NUM.
		/// </summary>
		private static bool AnyMangnitude(AllDataTypes _destination)
		{
			switch (_destination)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.DINT:
				case AllDataTypes.INT:
				case AllDataTypes.LINT:
				case AllDataTypes.LREAL:
				case AllDataTypes.REAL:
				case AllDataTypes.SINT:
				case AllDataTypes.TIME:
				case AllDataTypes.UDINT:
				case AllDataTypes.UINT:
				case AllDataTypes.USINT:
				case AllDataTypes.ULINT:
				case AllDataTypes.ANY_ELEMENTARY:
				case AllDataTypes.ANY_INT:
				case AllDataTypes.ANY_MAGNITUDE:
				case AllDataTypes.ANY_NUM:
				case AllDataTypes.ANY_REAL:
					return true;
			}

			return false;
		}

		private static bool AnyNum(AllDataTypes _destination)
		{
			switch (_destination)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.DINT:
				case AllDataTypes.INT:
				case AllDataTypes.LINT:
				case AllDataTypes.LREAL:
				case AllDataTypes.REAL:
				case AllDataTypes.SINT:
				case AllDataTypes.UDINT:
				case AllDataTypes.UINT:
				case AllDataTypes.USINT:
				case AllDataTypes.ULINT:
				case AllDataTypes.ANY_ELEMENTARY:
				case AllDataTypes.ANY_INT:
				case AllDataTypes.ANY_MAGNITUDE:
				case AllDataTypes.ANY_NUM:
				case AllDataTypes.ANY_REAL:
					return true;
			}

			return false;
		}

		/// <summary>
		/// The integer group lists ANY_MAGNITUDE and ANY_NUM, which contain it. It does not list
		/// ANY_REAL or ANY_BIT, so it never connects to either.
		/// </summary>
		private static bool AnyInt(AllDataTypes _destination)
		{
			switch (_destination)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.DINT:
				case AllDataTypes.INT:
				case AllDataTypes.LINT:
				case AllDataTypes.SINT:
				case AllDataTypes.UDINT:
				case AllDataTypes.UINT:
				case AllDataTypes.USINT:
				case AllDataTypes.ULINT:
				case AllDataTypes.ANY_ELEMENTARY:
				case AllDataTypes.ANY_INT:
				case AllDataTypes.ANY_MAGNITUDE:
				case AllDataTypes.ANY_NUM:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Every concrete type appears here, so ANY_ELEMENTARY connects to all of them and to each
		/// narrower group.
		/// </summary>
		private static bool AnyElementary(AllDataTypes _destination)
		{
			switch (_destination)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.BOOL:
				case AllDataTypes.BYTE:
				case AllDataTypes.DATE:
				case AllDataTypes.DATE_AND_TIME:
				case AllDataTypes.DINT:
				case AllDataTypes.DWORD:
				case AllDataTypes.INT:
				case AllDataTypes.LINT:
				case AllDataTypes.LREAL:
				case AllDataTypes.LWORD:
				case AllDataTypes.REAL:
				case AllDataTypes.SINT:
				case AllDataTypes.STRING:
				case AllDataTypes.TIME:
				case AllDataTypes.TIME_OF_DAY:
				case AllDataTypes.UDINT:
				case AllDataTypes.UINT:
				case AllDataTypes.USINT:
				case AllDataTypes.ULINT:
				case AllDataTypes.WORD:
				case AllDataTypes.WSTRING:
				case AllDataTypes.ANY_BIT:
				case AllDataTypes.ANY_INT:
				case AllDataTypes.ANY_MAGNITUDE:
				case AllDataTypes.ANY_NUM:
				case AllDataTypes.ANY_REAL:
				case AllDataTypes.ANY_STRING:
				case AllDataTypes.ANY_DATE:
					return true;
			}

			return false;
		}

		/// <summary>
		/// This covers BOOL and the BYTE, WORD, DWORD and LWORD types, with no numeric group
		/// listed, so ANY_BIT connects to no integer, real or numeric type.
		/// </summary>
		private static bool AnyBit(AllDataTypes datatype)
		{
			switch (datatype)
			{
				case AllDataTypes.ANY:
				case AllDataTypes.BOOL:
				case AllDataTypes.BYTE:
				case AllDataTypes.DWORD:
				case AllDataTypes.LWORD:
				case AllDataTypes.WORD:
				case AllDataTypes.ANY_BIT:
				case AllDataTypes.ANY_ELEMENTARY:
					return true;
			}

			return false;
		}
	}
}
