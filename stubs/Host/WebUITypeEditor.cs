// Stand-in for the CMS host's WebUITypeEditor<T>: the base of a control that the host shows in a
// dialog to edit one value, raising ValueChanged with the new value.
namespace Telerik.Cms.Web.UI
{
    using System;
    using System.Drawing.Design;
    using System.Web.UI.WebControls;

    public class ValueChangedEventArgs : EventArgs
    {
        private readonly object newValue;

        public ValueChangedEventArgs(object newValue)
        {
            this.newValue = newValue;
        }

        public object NewValue
        {
            get { return this.newValue; }
        }
    }

    public abstract class WebUITypeEditor<T> : CompositeControl
    {
        private static readonly object EventValueChanged = new object();

        public abstract T Value { get; set; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { this.Events.AddHandler(EventValueChanged, value); }
            remove { this.Events.RemoveHandler(EventValueChanged, value); }
        }

        public virtual UITypeEditorEditStyle GetEditStyle()
        {
            return UITypeEditorEditStyle.None;
        }

        public virtual void EditValue(T value)
        {
            this.Value = value;
        }

        protected virtual void OnValueChanged(ValueChangedEventArgs e)
        {
            EventHandler<ValueChangedEventArgs> handler = (EventHandler<ValueChangedEventArgs>)this.Events[EventValueChanged];
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
