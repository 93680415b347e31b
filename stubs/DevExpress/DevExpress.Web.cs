// Stand-in for DevExpress's ASP.NET controls, with only what the Generic Import page calls. Each has
// a client object named by its ClientID. PerformCallback posts the form in the background to the
// control, which raises Callback; the client then takes its new HTML, JSProperties and view state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; }
    }

    public delegate void CallbackEventHandlerBase(object source, CallbackEventArgsBase e);

    public class ClientSideEvents
    {
        public string SelectedIndexChanged { get; set; }
        public string Click { get; set; }
        public string EndCallback { get; set; }
    }

    public class CallbackControl : WebControl, IPostBackEventHandler, IPostBackDataHandler
    {
        /// <summary>
        /// Each callback here is a full postback whose returned page supplies the control's new
        /// HTML and view state. DevExpress callbacks instead render only the control and leave the
        /// page's view state as it was.
        /// </summary>
        const string Script = @"var dx = {};
function dxControl(id, uid, ev, js) {
  var o = window[id] = dx[id] = Object.assign(dx[id] || {}, js, { ev: ev });
  o.GetValue = () => document.querySelector('#' + id + ' select').value;
  o.PerformCallback = p => {
    var f = document.forms[0], d = new FormData(f);
    d.set('__EVENTTARGET', uid);
    d.set('__EVENTARGUMENT', p);
    fetch(f.action, { method: 'POST', body: d }).then(r => r.text()).then(t => {
      var n = new DOMParser().parseFromString(t, 'text/html'), e = n.getElementById(id);
      ['__VIEWSTATE', '__EVENTVALIDATION'].forEach(h => document.getElementById(h).value = n.getElementById(h).value);
      document.getElementById(id).outerHTML = e.outerHTML;
      eval(e.nextElementSibling.text);
      if (ev.EndCallback) ev.EndCallback(o, {});
    });
  };
}
function dxFire(t, name) { var o = dx[t.parentNode.id]; if (o && o.ev[name]) o.ev[name](o, {}); }
document.addEventListener('change', e => dxFire(e.target, 'SelectedIndexChanged'));
document.addEventListener('click', e => dxFire(e.target, 'Click'));";

        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();
        public Dictionary<string, object> JSProperties { get; } = new Dictionary<string, object>();
        public event CallbackEventHandlerBase Callback;

        public void RaisePostBackEvent(string eventArgument) => Callback?.Invoke(this, new CallbackEventArgsBase(eventArgument));

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            LoadValue(postCollection[postDataKey]);
            return false;
        }

        /// <summary>
        /// An empty body, and LoadPostData returns false, so no server-side value-changed event is
        /// ever raised. DevExpress editors raise theirs when a posted value changes.
        /// </summary>
        public void RaisePostDataChangedEvent() { }

        protected virtual void LoadValue(string value) { }

        protected virtual void RenderContent(HtmlTextWriter writer) => RenderChildren(writer);

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterClientScriptBlock(typeof(CallbackControl), "dx", Script, true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            Page.ClientScript.RegisterForEventValidation(UniqueID);
            writer.Write("<span id=\"" + ClientID + "\">");
            RenderContent(writer);
            string events = string.Join(",", typeof(ClientSideEvents).GetProperties().Select(p => p.Name + ":" + (p.GetValue(ClientSideEvents) ?? "null")));
            string properties = string.Join(",", JSProperties.Select(p => p.Key + ":" + HttpUtility.JavaScriptStringEncode(Convert.ToString(p.Value), true)));
            writer.Write("</span><script>dxControl('" + ClientID + "','" + UniqueID + "',{" + events + "},{" + properties + "})</script>");
        }
    }
}

namespace DevExpress.Web.ASPxEditors
{
    [Serializable]
    public class ListEditItem
    {
        public ListEditItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; }
        public object Value { get; }
    }

    public class ASPxComboBox : ASPxClasses.CallbackControl
    {
        public List<ListEditItem> Items => (List<ListEditItem>)(ViewState["Items"] ?? (ViewState["Items"] = new List<ListEditItem>()));

        public int SelectedIndex
        {
            get => (int?)ViewState["SelectedIndex"] ?? -1;
            set => ViewState["SelectedIndex"] = value;
        }

        public ListEditItem SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

        protected override void LoadValue(string value) => SelectedIndex = Items.FindIndex(i => Convert.ToString(i.Value) == value);

        protected override void RenderContent(HtmlTextWriter writer)
        {
            writer.Write("<select name=\"" + UniqueID + "\">");
            for (int i = 0; i < Items.Count; i++)
                writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(Items[i].Value)) + "\"" + (i == SelectedIndex ? " selected" : "") + ">" + HttpUtility.HtmlEncode(Items[i].Text) + "</option>");
            writer.Write("</select>");
        }
    }

    public class ASPxTextBox : ASPxClasses.CallbackControl
    {
        public string Text
        {
            get => (string)ViewState["Text"] ?? string.Empty;
            set => ViewState["Text"] = value;
        }

        protected override void LoadValue(string value) => Text = value;

        protected override void RenderContent(HtmlTextWriter writer) => writer.Write("<input type=\"text\" name=\"" + UniqueID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) + "\" />");
    }

    public class ASPxButton : ASPxClasses.CallbackControl
    {
        public string Text { get; set; }

        /// <summary>
        /// Renders as type="button", so a click only fires the Click client event. DevExpress's
        /// ASPxButton posts the page back by default.
        /// </summary>
        protected override void RenderContent(HtmlTextWriter writer) => writer.Write("<input type=\"button\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) + "\" />");
    }
}

namespace DevExpress.Web.ASPxCallbackPanel
{
    [ParseChildren(false)]
    public class ASPxCallbackPanel : ASPxClasses.CallbackControl { }
}

namespace DevExpress.Web.ASPxUploadControl
{
    public class ASPxUploadControl : FileUpload { }
}
