// The IDE stand-in's own part: the user in front of the dialogs. A modal dialog or message box that the code
// shows is printed (its title, text and fields) and answered as the IDESTANDIN_ANSWER setting says (OK by
// default; Cancel, Yes, No): OK presses the dialog's accept button, so the dialog's own checks run. Before it
// answers, the user fills the fields that IDESTANDIN_FIELDS names ("control=value;..." by the controls' names;
// "true"/"false" for check boxes and option buttons, "click" presses a button).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace IdeStandIn
{
    public static class Dialogs
    {
        static Ide _ide;
        static readonly HashSet<Form> _answered = new HashSet<Form>();

        /// <summary>The answer to give: OK, Cancel, Yes or No.</summary>
        public static string Answer { get; set; }

        /// <summary>Called with each dialog before it is answered, so a caller can fill its fields.</summary>
        public static Action<Form> Filling { get; set; }

        public static void Start(Ide ide)
        {
            if (_ide == null)
                Application.Idle += OnIdle;
            _ide = ide;
            Answer = Environment.GetEnvironmentVariable("IDESTANDIN_ANSWER") ?? "OK";
        }

        static void OnIdle(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                if (_answered.Contains(form))
                {
                    // The accept button did not close it (its checks failed): the user gives up.
                    _answered.Remove(form);
                    form.BeginInvoke((Action)(() => form.DialogResult = DialogResult.Cancel));
                    continue;
                }
                _answered.Add(form);
                form.FormClosed += (s, a) => _answered.Remove(form);
                _ide.Print("dialog [{0}] {1}", form.Text, Describe(form));
                Filling?.Invoke(form);
                form.BeginInvoke((Action)(() => Press(form)));
            }
        }

        static string Describe(Form form)
        {
            // A message box draws its text itself; the text is the form's field.
            var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (text != null)
                return (string)text.GetValue(form);
            return string.Join(" | ", All(form).Where(c => c.Visible && (c is Label || c is TextBoxBase || c is CheckBox || c is RadioButton || c is ComboBox) && !string.IsNullOrEmpty(c.Text))
                .Select(c => c is CheckBox ? c.Text + "=" + ((CheckBox)c).Checked : c is RadioButton ? c.Text + "=" + ((RadioButton)c).Checked : c.Text.Trim()));
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in All(child))
                    yield return grandChild;
            }
        }

        static void Press(Form form)
        {
            foreach (string field in (Environment.GetEnvironmentVariable("IDESTANDIN_FIELDS") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = field.Split(new[] { '=' }, 2);
                var control = All(form).FirstOrDefault(c => c.Name == pair[0]);
                if (control is Button && pair[1] == "click")
                    ((Button)control).PerformClick();
                else if (control is CheckBox)
                    ((CheckBox)control).Checked = bool.Parse(pair[1]);
                else if (control is RadioButton)
                    ((RadioButton)control).Checked = bool.Parse(pair[1]);
                else if (control != null)
                    control.Text = pair[1];
            }
            if (!form.Visible)
                return;
            DialogResult result;
            Enum.TryParse(Answer, true, out result);
            if (result == DialogResult.OK && form.AcceptButton != null)
                form.AcceptButton.PerformClick();
            else if (result == DialogResult.Cancel && form.CancelButton != null)
                form.CancelButton.PerformClick();
            else
                form.DialogResult = result == DialogResult.None ? DialogResult.OK : result;
        }
    }
}
