/*
 * The launcher's entry point. The verification child of JalbeTro.Prerequisites is started from this
 * program too, so it claims the arguments first; then the update screen check, else the window,
 * with JalbeTro.Updater updating and opening the studio from the launcher's folder.
 */
using System; using System.Windows.Forms;
static class StudioLauncher {
 [STAThread] static void Main(string[] args){if(JalbeTro.Prerequisites.TryHandleVerification(args))return;Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);if(UpdateForm.TryVerify(args))return;using(var form=new UpdateForm()){JalbeTro.Updater.Attach(form,AppDomain.CurrentDomain.BaseDirectory);Application.Run(form);}}
}
