// Stand-in for the CMS host's GenericContainer<TOwner>: the naming container that a control
// instantiates its template in, with lookups of the template's controls by ID.
namespace Telerik.Cms.Web.UI
{
    using System;
    using System.Web.UI;

    public class GenericContainer<TOwner> : Control, INamingContainer where TOwner : Control
    {
        private readonly TOwner owner;

        public GenericContainer(TOwner owner)
        {
            this.owner = owner;
        }

        public TOwner Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// The control of the template with that ID; an error names the ID when the template
        /// lacks it or it is of another type.
        /// </summary>
        public T FindRequiredControl<T>(string id) where T : class
        {
            T result = this.FindOptionalControl<T>(id);
            if (result == null)
            {
                throw new InvalidOperationException(string.Format(
                    "The template of {0} must contain a control with ID '{1}' of type {2}.",
                    typeof(TOwner).Name, id, typeof(T).Name));
            }
            return result;
        }

        /// <summary>
        /// The control of the template with that ID and type, or null. A template loaded from a
        /// user control file is searched inside that user control too.
        /// </summary>
        public T FindOptionalControl<T>(string id) where T : class
        {
            return (this.FindControl(id) ?? Find(this, id)) as T;
        }

        private Control Find(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                // A user control builds its children once it is initialized for the page.
                UserControl template = child as UserControl;
                if (template != null && this.owner.Page != null)
                {
                    template.InitializeAsUserControl(this.owner.Page);
                }
                Control found = child.ID == id ? child : Find(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
