// Stand-in for System.Windows.Interactivity (Interaction, BehaviorCollection): written from this project's callers; does the real work.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The behaviours of one object: each is attached to it when added.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        internal BehaviorCollection(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
        }

        public DependencyObject AssociatedObject { get; }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(AssociatedObject);
        }
    }

    /// <summary>
    /// Holds the attached property Behaviors, so XAML can write
    /// <c>&lt;i:Interaction.Behaviors&gt;&lt;local:SomeBehavior/&gt;&lt;/i:Interaction.Behaviors&gt;</c>.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name than "Behaviors", so that XAML goes through GetBehaviors,
        // which creates the collection, instead of reading the empty property.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
