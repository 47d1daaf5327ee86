/*
 * The installer window, laid out on a fixed 840 by 680 design canvas that is scaled uniformly and
 * centred in the client area, as UpdateForm does with its own canvas. The folder, status, progress
 * and installed state are fields that OnPaint draws; ChangeButton, InstallButton and
 * DesktopShortcut are the controls, placed on the same canvas. Install runs the steps on a worker
 * and reports on the form's own thread; once completed, the same button opens the written ONIX.exe.
 */
using System; using System.Diagnostics; using System.Drawing; using System.Drawing.Drawing2D; using System.IO; using System.Threading; using System.Threading.Tasks; using System.Windows.Forms;
internal sealed class InstallerForm : Form {
 static readonly Color muted=Color.FromArgb(150,150,150), white=Color.FromArgb(242,242,242);
 internal readonly SetupButton ChangeButton,InstallButton; internal readonly ShortcutCheck DesktopShortcut; readonly Bitmap mark,chrome;
 string folder,status="Ready to install.",exe; int progress; bool completed; float scale=1,ox,oy; readonly CancellationTokenSource cancel=new CancellationTokenSource();
 internal InstallerForm(){Text="ONIX Setup";FormBorderStyle=FormBorderStyle.Sizable;StartPosition=FormStartPosition.CenterScreen;AutoScaleMode=AutoScaleMode.None;BackColor=Color.Black;DoubleBuffered=true;SetStyle(ControlStyles.ResizeRedraw,true);ClientSize=new Size(840,680);folder=JalbeTro.Installation.ExistingFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Programs","ONIX"));mark=BrandAssets.Image("OnixMark.png");chrome=BrandAssets.Image("OnixChrome.png");InstallButton=new SetupButton("Install",true);ChangeButton=new SetupButton("Change",false);DesktopShortcut=new ShortcutCheck();Controls.AddRange(new Control[]{InstallButton,ChangeButton,DesktopShortcut});ChangeButton.Click+=(_,__)=>{using(var dialog=new FolderBrowserDialog{SelectedPath=folder})if(dialog.ShowDialog(this)==DialogResult.OK)InstallFolder=dialog.SelectedPath;};InstallButton.Click+=(_,__)=>{if(completed){Process.Start(new ProcessStartInfo(exe){UseShellExecute=false,WorkingDirectory=Path.GetDirectoryName(exe)});Close();}else Install();};FormClosed+=(_,__)=>cancel.Cancel();Resize+=(_,__)=>LayoutDesign();LayoutDesign();}
 /// <summary>
 /// Runs Action on the form's thread; reports that arrive after the window is gone are dropped.
 /// </summary>
 void OnForm(Action action){if(IsHandleCreated&&!IsDisposed)BeginInvoke(action);}
 /// <summary>
 /// The folder and shortcut choice are read on the form's thread before the worker starts. Any
 /// failure, the shortcut step's included, shows its message and leaves Install ready to retry.
 /// </summary>
 void Install(){SetBusy(true);string target=folder;bool desktop=DesktopShortcut.Checked;var token=cancel.Token;Status="Checking required components.";ProgressValue=-1;
  Task.Run(()=>{try{JalbeTro.Prerequisites.Ensure((value,message)=>OnForm(()=>{ProgressValue=value;Status=message;}),token);OnForm(()=>{Status="Installing ONIX.";ProgressValue=-1;});string written=Setup.WriteLauncher(target);Setup.RegisterUninstaller(target);Setup.Shortcuts(written,desktop,Environment.GetFolderPath(Environment.SpecialFolder.Programs),Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
   OnForm(()=>{exe=written;Status="ONIX is installed.";ProgressValue=100;Completed=true;SetBusy(false);});}catch(Exception ex){OnForm(()=>{Status=ex.Message;SetBusy(false);});}});}
 internal string InstallFolder{get{return folder;}set{folder=value;Invalidate();}}
 internal string Status{get{return status;}set{status=value;Invalidate();}}
 /// <summary>
 /// Percent of the bar; a negative value means indeterminate and draws no fill.
 /// </summary>
 internal int ProgressValue{get{return progress;}set{progress=Math.Min(100,value);Invalidate();}}
 /// <summary>
 /// The installed state: the headline says so and the install button reads Open ONIX.
 /// </summary>
 internal bool Completed{get{return completed;}set{completed=value;InstallButton.Text=InstallButton.AccessibleName=value?"Open ONIX":"Install";InstallButton.Invalidate();Invalidate();}}
 /// <summary>
 /// Only the Enabled flags change, so the shortcut choice keeps its value across a retry.
 /// </summary>
 internal void SetBusy(bool busy){ChangeButton.Enabled=DesktopShortcut.Enabled=InstallButton.Enabled=!busy;}
 void Place(Control c,float x,float y,float w,float h){c.SetBounds((int)(ox+x*scale),(int)(oy+y*scale),(int)(w*scale),(int)(h*scale));}
 /// <summary>
 /// A 630 by 510 client gives scale 0.75 and no offset; 1000 by 680 gives scale 1 and ox 80.
 /// </summary>
 void LayoutDesign(){scale=Math.Min(ClientSize.Width/840f,ClientSize.Height/680f);ox=(ClientSize.Width-840*scale)/2;oy=(ClientSize.Height-680*scale)/2;Place(ChangeButton,610,350,124,44);Place(InstallButton,560,612,200,46);Place(DesktopShortcut,106,414,250,29);ChangeButton.DesignScale=InstallButton.DesignScale=DesktopShortcut.DesignScale=scale;Invalidate(true);}
 void TextAt(Graphics g,string value,float size,FontStyle style,Color color,float x,float y,float w,float h,bool center=false){BrandDrawing.DrawText(g,value,size,style,color,new RectangleF(x,y,w,h),center);}
 protected override void OnPaint(PaintEventArgs e){base.OnPaint(e);var g=e.Graphics;g.Clear(Color.Black);g.SmoothingMode=SmoothingMode.AntiAlias;g.TranslateTransform(ox,oy);g.ScaleTransform(scale,scale);
  using(var top=new SolidBrush(Color.FromArgb(5,5,5)))g.FillRectangle(top,0,0,840,64);g.DrawImage(mark,28,16,49,32);TextAt(g,"ONIX",19,FontStyle.Bold,white,89,17,140,30);
  using(var line=new Pen(Color.FromArgb(37,37,37))){g.DrawLine(line,0,64,840,64);g.DrawLine(line,0,590,840,590);}
  g.DrawImage(chrome,270,92,300,100);TextAt(g,completed?"ONIX is installed.":"Install ONIX.",34,FontStyle.Bold,white,60,204,720,44,true);TextAt(g,completed?"Open ONIX to start enhancing your clips.":"Local video enhancement · Stable channel",15,FontStyle.Regular,muted,60,250,720,26,true);
  using(var card=new SolidBrush(Color.FromArgb(10,10,10)))using(var stroke=new Pen(Color.FromArgb(51,51,51)))using(var path=BrandDrawing.Round(new RectangleF(80,300,680,260),22)){g.FillPath(card,path);g.DrawPath(stroke,path);}
  TextAt(g,"INSTALL LOCATION",10,FontStyle.Regular,muted,106,322,480,22);TextAt(g,folder,14,FontStyle.Regular,white,106,346,490,52);
  // The status line carries the percent when it is known; the bar below shows the same value.
  TextAt(g,status+(progress>0&&progress<100&&!completed?"  "+progress+"%":""),13,FontStyle.Regular,muted,106,466,628,40);using(var track=new SolidBrush(Color.FromArgb(41,41,41)))using(var fill=new SolidBrush(white)){g.FillRectangle(track,106,516,628,5);if(progress>0)g.FillRectangle(fill,106,516,628*progress/100f,5);}
  TextAt(g,"Windows · Stable channel",12,FontStyle.Regular,muted,80,612,400,46);}
 protected override void Dispose(bool disposing){if(disposing){cancel.Dispose();mark.Dispose();chrome.Dispose();}base.Dispose(disposing);}
}
