// The host's base page (each page's Inherits) for running under Mono. Mono hands saved
// control state back by the order in which controls registered for it, not by control, so a
// control that registers at another point of the next request (the file manager's controls build
// their children at different points) would be given another control's state. This page keeps
// the states by UniqueID, as ASP.NET does: on a postback each registered control gets its own
// state before its children are built, and so do the controls that building them registers.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

public class ControlStatePage : Page
{
    private static readonly FieldInfo Registered = typeof(Page).GetField("requireStateControls", BindingFlags.NonPublic | BindingFlags.Instance);
    private static readonly MethodInfo LoadState = typeof(Control).GetMethod("LoadControlState", BindingFlags.NonPublic | BindingFlags.Instance);

    protected override void SavePageStateToPersistenceMedium(object state)
    {
        Pair pair = state as Pair;
        Pair controlState = pair == null ? null : pair.Second as Pair;
        List<Control> registered = Registered == null ? null : Registered.GetValue(this) as List<Control>;
        if (controlState != null && registered != null)
        {
            object[] states = (object[])controlState.First;
            Hashtable byId = new Hashtable();
            for (int i = 0; i < states.Length && i < registered.Count; i++)
                if (states[i] != null && InPage(registered[i]))
                    byId[registered[i].UniqueID] = states[i];
            pair.Second = byId;
        }
        base.SavePageStateToPersistenceMedium(state);
    }

    protected override object LoadPageStateFromPersistenceMedium()
    {
        Pair pair = base.LoadPageStateFromPersistenceMedium() as Pair;
        Hashtable byId = pair == null ? null : pair.Second as Hashtable;
        if (byId != null && LoadState != null)
        {
            pair.Second = null;
            Load(this, byId);
        }
        return pair;
    }

    // In page order: a registered control gets its own state, then its children are built (a
    // composite control's too, as their registrations must come now), and so on down.
    private void Load(Control control, Hashtable byId)
    {
        bool registered = RequiresControlState(control);
        object state = registered ? byId[control.UniqueID] : null;
        if (state != null)
        {
            byId.Remove(control.UniqueID);
            LoadState.Invoke(control, new object[] { state });
        }
        if (registered || control is CompositeControl || control.HasControls())
        {
            foreach (Control child in control.Controls)
                Load(child, byId);
        }
    }

    private static bool InPage(Control control)
    {
        while (control != null && !(control is Page))
            control = control.Parent;
        return control != null;
    }
}
