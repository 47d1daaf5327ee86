/*
 * The launcher's entry point. The verification child of JalbeTro.Prerequisites is started from this
 * program too, so it claims the arguments first; then the update screen check, else the window.
 */
using System; using System.Windows.Forms;
static class StudioLauncher {
 [STAThread] static void Main(string[] args){if(JalbeTro.Prerequisites.TryHandleVerification(args))return;Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);if(UpdateForm.TryVerify(args))return;using(var form=new UpdateForm())Application.Run(form);}
}
