/*
 * Drives the signing property page, the two password dialogs and the Silverlight property page of
 * a project opened in a TestIde. It then checks what they wrote to the project file or printed.
 * Dialog fields are filled by control name through the Dialogs.Filling hook when a form is shown.
 * The signing page instead reads its inputs from the IDESTANDIN_FIELDS environment variable, which
 * is cleared in finally. Refusals are matched by the SR text of their messages in the printed
 * output.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IdeStandIn;
using Microsoft.VisualStudio.Editors.PropertyPages;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;
using Xunit;

namespace Tests
{
    public class PropertyPageTests
    {
        static Control Find(Control parent, string name)
        {
            // Searches the control and its descendants depth-first by Name and returns the first
            // match, or null. Select is lazy, so the search stops at the first child subtree that
            // holds a match.
            return parent.Name == name ? parent : parent.Controls.Cast<Control>().Select(c => Find(c, name)).FirstOrDefault(c => c != null);
        }

        /// <summary>Shows the dialog with its fields filled as given (the user presses OK) and returns how it closed.</summary>
        static DialogResult Show(Form dialog, params string[] fields)
        {
            // The hook runs for every shown form, and the check leaves other forms alone. fields
            // must come in name/text pairs, each name belonging to a control on the dialog.
            Dialogs.Filling = f =>
            {
                if (f == dialog)
                    for (int i = 0; i < fields.Length; i += 2)
                        Find(dialog, fields[i]).Text = fields[i + 1];
            };
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                // Clearing the hook keeps it from filling later dialogs. The dialog is disposed
                // whether ShowDialog returned or threw.
                Dialogs.Filling = null;
                dialog.Dispose();
            }
        }

        [Fact]
        public void SigningPageRecordsANewKeyAndItsPasswordDialogsRefuseEmptyShortAndMismatchedPasswords()
        {
            using (var ide = new TestIde())
            {
                // The user presses New on the signing page, types the password twice, and closes the page with OK.
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                // Entries are name=value, separated by semicolons, and click presses the button
                // instead of setting text.
                Environment.SetEnvironmentVariable("IDESTANDIN_FIELDS", "_newKeyButton=click;PassTextBox=secret1;ConfirmTextBox=secret1");
                try
                {
                    Assert.True(ide.Ide.ShowPropertyPage(project, "Signing"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("IDESTANDIN_FIELDS", null);
                }
                string text = File.ReadAllText(file);
                // The new key file is named after the project, App.pfx, and signing is turned on
                // in the project file.
                Assert.Contains("<AssemblyOriginatorKeyFile>App.pfx</AssemblyOriginatorKeyFile>", text);
                Assert.Contains("<SignAssembly>true</SignAssembly>", text);
                string keyFile = Path.Combine(Path.GetDirectoryName(file), "App.pfx");
                // The factories give a fresh dialog for every check, since Show disposes each one.
                Func<ChangePasswordDialog> change = () => new ChangePasswordDialog(keyFile, SLPackage.Package);
                Func<PfxPasswordDialog> pfx = () => new PfxPasswordDialog("New key", null, true);

                // Each refused case closes with Cancel and prints its message: no new password,
                // the too-short abc, a retype that differs, a wrong old password, and no old
                // password.
                Assert.Equal(DialogResult.Cancel, Show(change(), "OldPasswordTextBox", "secret1"));
                Assert.Contains(SR.GetString(SR.PPG_Signing_NewPassEmpty), ide.Printed);
                Assert.Equal(DialogResult.Cancel, Show(change(), "OldPasswordTextBox", "secret1", "NewPasswordTextBox", "abc", "RetypeTextBox", "abc"));
                Assert.Contains(SR.GetString(SR.PPG_Signing_NewPassTooShort), ide.Printed);
                Assert.Equal(DialogResult.Cancel, Show(change(), "OldPasswordTextBox", "secret1", "NewPasswordTextBox", "secret2", "RetypeTextBox", "secret3"));
                Assert.Contains(SR.GetString(SR.PPG_Signing_NewPassMismatch), ide.Printed);
                Assert.Equal(DialogResult.Cancel, Show(change(), "OldPasswordTextBox", "wrong11", "NewPasswordTextBox", "secret2", "RetypeTextBox", "secret2"));
                Assert.Contains(SR.GetString(SR.PPG_Signing_OldPassWrong), ide.Printed);
                Assert.Equal(DialogResult.Cancel, Show(change(), "NewPasswordTextBox", "secret2", "RetypeTextBox", "secret2"));
                Assert.Contains(SR.GetString(SR.PPG_Signing_OldPassEmpty), ide.Printed);
                // Only the complete valid set closes with OK and changes the key's password to
                // secret2.
                Assert.Equal(DialogResult.OK, Show(change(), "OldPasswordTextBox", "secret1", "NewPasswordTextBox", "secret2", "RetypeTextBox", "secret2"));
                // The old password no longer opens the key, so StrongNameKeys reports
                // InvalidPassword.
                Assert.Equal(StrongNameKeys.InvalidPassword, new StrongNameKeys().ChangePassword(keyFile, "secret1", "secret3"));

                // With nothing typed the dialog complains about the confirmation first. With only
                // the confirmation typed it complains about the password.
                Assert.Equal(DialogResult.Cancel, Show(pfx()));
                Assert.Contains(SR.GetString("PPG_Signing_NoConfirm"), ide.Printed);
                Assert.Equal(DialogResult.Cancel, Show(pfx(), "ConfirmTextBox", "secret1"));
                Assert.Contains(SR.GetString("PPG_Signing_NoPassword"), ide.Printed);
                Assert.Equal(DialogResult.Cancel, Show(pfx(), "PassTextBox", "secret1", "ConfirmTextBox", "secret2"));
                Assert.Contains(SR.GetString("PPG_Signing_PasswordMismatch"), ide.Printed);
                var accepted = pfx();
                Assert.Equal(DialogResult.OK, Show(accepted, "PassTextBox", "secret1", "ConfirmTextBox", "secret1"));
                // Password is still readable after Show has disposed the accepted dialog.
                Assert.Equal("secret1", accepted.Password);
            }
        }

        [Fact]
        public void SilverlightPageAppliesItsChangesToTheProject()
        {
            using (var ide = new TestIde())
            {
                string file = ide.WriteProject();
                var project = ide.Ide.OpenProject(file);
                var page = new SilverlightPropertyPageComClass();
                // The page works on an ExtendedBrowseObject wrapping the project. Activate returns
                // its control, filled from the project's current properties.
                page.SetObjects(new object[] { new ExtendedBrowseObject(ide.Ide, project) });
                var control = page.Activate();
                Assert.Equal("App.xap", Find(control, "_xapFilenameTextBox").Text);
                // A freshly loaded page is not dirty.
                Assert.False(page.IsPageDirty());

                Find(control, "_xapFilenameTextBox").Text = "Other.xap";
                ((CheckBox)Find(control, "_enableOutOfBrowserCheckBox")).Checked = true;
                // Editing a text box and a check box marks the page dirty. Apply writes the
                // values, and SaveSolutionElement saves the project file so that it can be read
                // back.
                Assert.True(page.IsPageDirty());
                page.Apply();
                page.Deactivate();
                ide.Ide.Solution.SaveSolutionElement(0, project, 0);

                string text = File.ReadAllText(file);
                Assert.Contains("<XapFilename>Other.xap</XapFilename>", text);
                Assert.Contains("<EnableOutOfBrowser>true</EnableOutOfBrowser>", text);
                // Enabling out-of-browser also creates Properties/OutOfBrowserSettings.xml beside
                // the project file.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(file), "Properties", "OutOfBrowserSettings.xml")));
            }
        }
    }
}
