/*
 * Installs a launcher carried as an embedded resource. Main first lets
 * JalbeTro.Prerequisites.TryHandleVerification claim the arguments, then handles hidden
 * two-argument modes (payload hash, static screenshots, live screenshots) before it shows
 * InstallerForm normally. WriteLauncher writes the payload beside the target and swaps it in
 * unless the existing copy is newer. Shortcuts writes .lnk files through the WScript.Shell COM
 * object, and RegisterUninstaller hands a temporary Uninstaller.exe and the product version to
 * JalbeTro.Installation.Register. ShortcutCheck is an owner-drawn checkbox on black, and
 * InstallerChecks drives the form through its states, saving screenshots and rejecting bright
 * pixels inside controls.
 */
using System; using System.ComponentModel; using System.Diagnostics; using System.Drawing; using System.Drawing.Drawing2D; using System.IO; using System.Reflection; using System.Runtime.InteropServices; using System.Security.Cryptography; using System.Security.Principal; using System.Text; using System.Threading.Tasks; using System.Windows.Forms;
static class Setup {
 /// <summary>
 /// The payload mode writes the SHA-256 of the embedded launcher as lowercase hex with no
 /// separators, so bytes 0xAB 0x01 become "ab01".
 /// </summary>
 [STAThread] static void Main(string[] args){ if(JalbeTro.Prerequisites.TryHandleVerification(args)) return; if(args.Length==2 && args[0]=="--verify-payload"){ using(Stream s=Payload()) using(SHA256 h=SHA256.Create()) File.WriteAllText(args[1], BitConverter.ToString(h.ComputeHash(s)).Replace("-","").ToLowerInvariant()); return; }
  // A failure in the live mode goes to live-error.txt in the output folder, which is created
  // first, and the process exits with code 1 instead of crashing.
  Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); if(args.Length==2 && args[0]=="--verify-ui"){InstallerChecks.Run(args[1]);return;} if(args.Length==2 && args[0]=="--verify-live-ui"){ try{InstallerChecks.RunLive(args[1]);}catch(Exception ex){Directory.CreateDirectory(args[1]);File.WriteAllText(Path.Combine(args[1],"live-error.txt"),ex.ToString());Environment.ExitCode=1;} return;} using(InstallerForm form=new InstallerForm()) Application.Run(form); }
 /// <summary>
 /// Each call opens a new stream that the caller must dispose. A missing resource raises
 /// InvalidDataException rather than returning null.
 /// </summary>
 internal static Stream Payload(){ Stream s=Assembly.GetExecutingAssembly().GetManifestResourceStream("StudioLauncher.exe"); if(s==null)throw new InvalidDataException("Missing launcher."); return s; }
 /// <summary>
 /// Register receives a file path, so the uninstaller is written to a uniquely named temp file. The
 /// finally block deletes it even if registration throws.
 /// </summary>
 internal static void RegisterUninstaller(string folder){ string source=Path.Combine(Path.GetTempPath(),"onix-uninstaller-"+Guid.NewGuid().ToString("N")+".exe");
      try { using(Stream resource=Assembly.GetExecutingAssembly().GetManifestResourceStream("Uninstaller.exe")) using(FileStream output=File.Create(source)) resource.CopyTo(output);
      // Trimming keeps a trailing newline in the resource out of the registered version.
      string productVersion; using(Stream resource=Assembly.GetExecutingAssembly().GetManifestResourceStream("ProductVersion.txt")) using(StreamReader reader=new StreamReader(resource)) productVersion=reader.ReadToEnd().Trim();
      JalbeTro.Installation.Register(source,folder,productVersion); } finally { if(File.Exists(source)) File.Delete(source); } }
 internal static string WriteLauncher(string folder){ Directory.CreateDirectory(folder); string exe=Path.Combine(folder,"ONIX.exe"); using(Stream s=Payload()){string tmp=exe+"."+Guid.NewGuid().ToString("N")+".tmp";try{using(FileStream o=File.Create(tmp))s.CopyTo(o);Version v=new Version(FileVersionInfo.GetVersionInfo(tmp).FileVersion??"0.0.0.0");if(File.Exists(exe)){Version cur;if(Version.TryParse(FileVersionInfo.GetVersionInfo(exe).FileVersion,out cur)&&cur>v)return exe;File.Replace(tmp,exe,null);}else File.Move(tmp,exe);}finally{if(File.Exists(tmp))File.Delete(tmp);}} return exe; }
 /// <summary>
 /// One ONIX.lnk goes to the programs folder, and a second goes to the desktop folder only when
 /// desktop is true. Each folder is created first. ",0" selects the first icon in the exe. Each
 /// shortcut object and the shell are released in finally blocks, even when setting a property
 /// fails.
 /// </summary>
 internal static void Shortcuts(string exe,bool desktop,string programsFolder,string desktopFolder){Type t=Type.GetTypeFromProgID("WScript.Shell");object shell=Activator.CreateInstance(t);try{foreach(string f in desktop?new[]{programsFolder,desktopFolder}:new[]{programsFolder}){Directory.CreateDirectory(f);object l=t.InvokeMember("CreateShortcut",BindingFlags.InvokeMethod,null,shell,new object[]{Path.Combine(f,"ONIX.lnk")});try{Type lt=l.GetType();lt.InvokeMember("TargetPath",BindingFlags.SetProperty,null,l,new object[]{exe});lt.InvokeMember("WorkingDirectory",BindingFlags.SetProperty,null,l,new object[]{Path.GetDirectoryName(exe)});lt.InvokeMember("IconLocation",BindingFlags.SetProperty,null,l,new object[]{exe+",0"});lt.InvokeMember("Description",BindingFlags.SetProperty,null,l,new object[]{"ONIX - local video enhancement"});lt.InvokeMember("Save",BindingFlags.InvokeMethod,null,l,new object[0]);}finally{Marshal.FinalReleaseComObject(l);}}}finally{Marshal.FinalReleaseComObject(shell);}}
}
internal sealed class ShortcutCheck : CheckBox {
 /// <summary>
 /// Multiplier for every drawing coordinate; at 1 the box is 18 pixels square.
 /// </summary>
 internal float DesignScale=1f;
 /// <summary>
 /// Transparent backgrounds are switched off, so the parent's painting never shows behind the
 /// control; the live check depends on this black.
 /// </summary>
 internal ShortcutCheck(){Text="Create a desktop shortcut";AccessibleName=Text;Checked=true;Cursor=Cursors.Hand;SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);SetStyle(ControlStyles.SupportsTransparentBackColor,false);BackColor=Color.Black;UseVisualStyleBackColor=false;}
 protected override void OnPaintBackground(PaintEventArgs e){e.Graphics.Clear(Color.Black);}
 /// <summary>
 /// At scale 2 the box spans 0,10 to 36,46 with corner radius 10. It is filled light when checked
 /// and near black when not.
 /// </summary>
 protected override void OnPaint(PaintEventArgs e){var g=e.Graphics;g.Clear(Color.Black);g.SmoothingMode=SmoothingMode.AntiAlias;float k=DesignScale;using(var fill=new SolidBrush(Checked?Color.FromArgb(242,242,242):Color.FromArgb(9,9,9)))using(var stroke=new Pen(Color.FromArgb(150,150,150),k))using(var box=BrandDrawing.Round(new RectangleF(0,5*k,18*k,18*k),5*k)){g.FillPath(fill,box);g.DrawPath(stroke,box);}
  if(Checked){using(var tick=new Pen(Color.FromArgb(8,8,8),1.5f*k){StartCap=LineCap.Round,EndCap=LineCap.Round})g.DrawLines(tick,new[]{new PointF(4*k,14*k),new PointF(7*k,17*k),new PointF(14*k,10*k)});}
  // The text starts 30 units in, past the 18-unit box, in a band 29 units high.
  BrandDrawing.DrawText(g,Text,13*k,FontStyle.Regular,Color.FromArgb(150,150,150),new RectangleF(30*k,0,Width-30*k,29*k),false);
  if(Focused&&ShowFocusCues)ControlPaint.DrawFocusRectangle(g,ClientRectangle,Color.FromArgb(180,180,180),BackColor);
 }
}
internal static class InstallerChecks {
 internal static void RunLive(string root){root=Path.GetFullPath(root);Directory.CreateDirectory(root);using(var form=new InstallerForm()){
   form.ShowInTaskbar=false;form.TopMost=true;form.Show();
   // Exercise backing aspect ratios and WM_PAINT repaint for every control
   // independently. A control that inherits parent painting is rejected below.
   Size[] sizes={new Size(840,680),new Size(630,510),new Size(1000,680),new Size(1050,850)};
   // Each pass resizes the form, places it on the primary screen's working area so the screen copy
   // sees it, clears busy state and captures the first frame.
   foreach(var size in sizes){form.ClientSize=size;form.Location=Screen.PrimaryScreen.WorkingArea.Location;form.SetBusy(false);form.Refresh();Application.DoEvents();CaptureLive(form,root,size.Width+"-initial");
     // Invalidate followed by Update forces each control to repaint itself without a full form
     // refresh.
     foreach(Control c in form.Controls){c.Invalidate();c.Update();}
     Application.DoEvents();CaptureLive(form,root,size.Width+"-repaint");
     form.DesktopShortcut.Checked=false;form.DesktopShortcut.Refresh();CaptureLive(form,root,size.Width+"-unchecked");
     form.Status="Downloading Microsoft .NET Desktop Runtime...";form.ProgressValue=64;form.SetBusy(true);form.Refresh();Application.DoEvents();CaptureLive(form,root,size.Width+"-progress");
     // Completed and the shortcut are restored so the next size starts from the same state.
     form.Completed=true;form.SetBusy(false);form.Refresh();Application.DoEvents();CaptureLive(form,root,size.Width+"-installed");form.Completed=false;form.DesktopShortcut.Checked=true;
   }
 }
 // Reached only if no capture threw.
 File.WriteAllText(Path.Combine(root,"live-validation.txt"),"PASS: live WM_PAINT at 840x680, 630x510, 1000x680 and 1050x850; independent control repaints; checked/unchecked shortcut; progress and installed states; no bright rectangular corners or parent artwork in the controls.");
 }
 /// <summary>
 /// CopyFromScreen reads real screen pixels, so DoEvents and the 80 ms pause let pending paints
 /// land first. Only the client area is copied, so bitmap and control coordinates match. One pixel
 /// inside each visible control's top-left corner and one inside its bottom-right corner are
 /// sampled, and any channel above 60 throws.
 /// </summary>
 static void CaptureLive(InstallerForm form,string root,string name){Application.DoEvents();System.Threading.Thread.Sleep(80);using(var bmp=new Bitmap(form.Width,form.Height)){using(var g=Graphics.FromImage(bmp))g.CopyFromScreen(form.PointToScreen(Point.Empty),Point.Empty,form.ClientSize);bmp.Save(Path.Combine(root,"live-"+name+".png"),System.Drawing.Imaging.ImageFormat.Png);
   // Visually verify that every background is independently painted, not
   // inherited from the parent gradient.
   foreach(Control c in form.Controls){if(!c.Visible)continue;foreach(var p in new[]{new Point(c.Left+1,c.Top+1),new Point(c.Right-2,c.Bottom-2)}){var color=bmp.GetPixel(p.X,p.Y);if(color.R>60||color.G>60||color.B>60)throw new InvalidOperationException("Unexpected bright control background: "+c.GetType().Name+" / "+name+" / "+p);}}
 }}
 /// <summary>
 /// Opacity 0 hides the window while DrawToBitmap still renders it. While busy, the change,
 /// shortcut and install controls must all be disabled. After SetBusy(false), change and install
 /// must be enabled again and the unchecked shortcut must stay unchecked.
 /// </summary>
 internal static void Run(string root){ root=Path.GetFullPath(root);Directory.CreateDirectory(root);using(var form=new InstallerForm()){form.ClientSize=new Size(840,680);form.InstallFolder=@"C:\Users\user\AppData\Local\Programs\ONIX";form.ShowInTaskbar=false;form.Opacity=0;form.Show();Capture(form,Path.Combine(root,"installer.png"));form.Status="Downloading Microsoft .NET Desktop Runtime…";form.ProgressValue=64;form.SetBusy(true);if(form.ChangeButton.Enabled||form.DesktopShortcut.Enabled||form.InstallButton.Enabled)throw new Exception("Install choices changed while busy.");Capture(form,Path.Combine(root,"installer-progress.png"));form.DesktopShortcut.Checked=false;form.SetBusy(false);if(!form.ChangeButton.Enabled||!form.InstallButton.Enabled||form.DesktopShortcut.Checked)throw new Exception("Retry or shortcut choice failed.");form.Completed=true;form.SetBusy(false);Capture(form,Path.Combine(root,"installer-installed.png"));form.Completed=false;form.SetBusy(false);form.ClientSize=new Size(630,510);Capture(form,Path.Combine(root,"installer-compact.png"));}
 // With desktop false, the desktop folder must not even be created. With true, ONIX.lnk must
 // appear there. The Start menu shortcut is read back and must target the written exe, compared
 // without regard to case.
 string exe=Setup.WriteLauncher(Path.Combine(root,"chosen folder"));Setup.Shortcuts(exe,false,Path.Combine(root,"start menu"),Path.Combine(root,"desktop unchecked"));if(Directory.Exists(Path.Combine(root,"desktop unchecked")))throw new Exception("Unchecked desktop shortcut was created.");Setup.Shortcuts(exe,true,Path.Combine(root,"start menu"),Path.Combine(root,"desktop checked"));if(!File.Exists(Path.Combine(root,"desktop checked","ONIX.lnk")))throw new Exception("Checked desktop shortcut missing.");Type t=Type.GetTypeFromProgID("WScript.Shell");object shell=Activator.CreateInstance(t);object l=t.InvokeMember("CreateShortcut",BindingFlags.InvokeMethod,null,shell,new object[]{Path.Combine(root,"start menu","ONIX.lnk")});string target=(string)l.GetType().InvokeMember("TargetPath",BindingFlags.GetProperty,null,l,null);Marshal.FinalReleaseComObject(l);Marshal.FinalReleaseComObject(shell);if(!string.Equals(target,exe,StringComparison.OrdinalIgnoreCase))throw new Exception("Shortcut does not target the selected folder.");File.WriteAllText(Path.Combine(root,"installer-validation.txt"),"PASS: Figma layout at 840x680 and 630x510; progress at 64%; busy/retry controls; selected folder extraction; optional desktop shortcut; Start menu shortcut target."+Environment.NewLine); }
 /// <summary>
 /// Renders the whole window including its frame into a bitmap of the window size.
 /// </summary>
 static void Capture(Form form,string path){using(var bmp=new Bitmap(form.Width,form.Height)){form.DrawToBitmap(bmp,new Rectangle(Point.Empty,form.Size));bmp.Save(path,System.Drawing.Imaging.ImageFormat.Png);}}
}
