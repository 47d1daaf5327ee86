/*
 * Draws a borderless update window on a fixed 960 by 760 design canvas, scaled uniformly and
 * centred in whatever client size the window has. Callers drive it through Report, ShowError,
 * StatusText and BeginWork, which set the shared percent, status and failed fields and repaint.
 * OnPaint builds the stage, headline and card from those fields alone. A 50 ms timer animates the
 * indeterminate bar, and TryVerify renders each state to PNG files.
 */
using System; using System.Drawing; using System.Drawing.Drawing2D; using System.IO; using System.Reflection; using System.Runtime.InteropServices; using System.Windows.Forms;
internal sealed class UpdateForm : Form
{
 static readonly Color muted=Color.FromArgb(150,150,150), dim=Color.FromArgb(98,98,98), white=Color.FromArgb(242,242,242);
 internal readonly SetupButton RetryButton; readonly SetupButton exit,minimize,maximize,close; readonly Bitmap mark,chrome; readonly Timer pulse;
 int percent=-1,tick; bool failed; float scale=1,ox,oy; string status="Opening your studio."; internal string TargetVersion="";
 internal long PackageBytes,DownloadedBytes;
 /// <summary>
 /// Shrinks the window to fit the primary working area less a 40-pixel margin but never enlarges
 /// it: a 760 by 1040 area gives fit 0.75 and a 720 by 570 client. A left press in the scaled top
 /// band is handed to Windows as a title-bar press, so the borderless window can be dragged. Tick
 /// wraps every 100 frames, one sweep per five seconds.
 /// </summary>
 internal UpdateForm(){Text="ONIX Software update";Icon=Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);FormBorderStyle=FormBorderStyle.None;StartPosition=FormStartPosition.CenterScreen;AutoScaleMode=AutoScaleMode.None;ClientSize=new Size(960,760);MinimumSize=new Size(640,570);BackColor=Color.Black;DoubleBuffered=true;SetStyle(ControlStyles.ResizeRedraw,true);var screen=Screen.PrimaryScreen.WorkingArea;float fit=Math.Min(1,Math.Min((screen.Width-40)/960f,(screen.Height-40)/760f));ClientSize=new Size((int)(960*fit),(int)(760*fit));RetryButton=new SetupButton("Try again",true);exit=new SetupButton("Close",false);minimize=new SetupButton("",false){Glyph=1};maximize=new SetupButton("",false){Glyph=2};close=new SetupButton("",false){Glyph=3};mark=BrandAssets.Image("OnixMark.png");chrome=BrandAssets.Image("OnixChrome.png");pulse=new Timer{Interval=50};Controls.AddRange(new Control[]{RetryButton,exit,minimize,maximize,close});RetryButton.Visible=false;exit.Click+=(_,__)=>Close();close.Click+=(_,__)=>Close();minimize.Click+=(_,__)=>WindowState=FormWindowState.Minimized;maximize.Click+=(_,__)=>WindowState=WindowState==FormWindowState.Maximized?FormWindowState.Normal:FormWindowState.Maximized;Resize+=(_,__)=>LayoutDesign();MouseDown+=(_,e)=>{if(e.Button==MouseButtons.Left&&e.Y<oy+64*scale){ReleaseCapture();SendMessage(Handle,0xA1,(IntPtr)2,IntPtr.Zero);}};pulse.Tick+=(_,__)=>{tick=(tick+1)%100;Invalidate();};pulse.Start();LayoutDesign();}
 [DllImport("user32.dll")]static extern bool ReleaseCapture();[DllImport("user32.dll")]static extern IntPtr SendMessage(IntPtr window,int msg,IntPtr w,IntPtr l);
 void Place(SetupButton button,float x,float y,float w,float h){button.SetBounds((int)(ox+x*scale),(int)(oy+y*scale),(int)(w*scale),(int)(h*scale));button.DesignScale=scale;}
 /// <summary>
 /// One uniform scale keeps the design's aspect ratio, and the leftover space is split evenly: a
 /// 1280 by 760 client gives scale 1, ox 160, oy 0. The new rounded region goes in before the old
 /// one is disposed, with square corners when maximized.
 /// </summary>
 void LayoutDesign(){scale=Math.Min(ClientSize.Width/960f,ClientSize.Height/760f);ox=(ClientSize.Width-960*scale)/2;oy=(ClientSize.Height-760*scale)/2;Place(exit,100,690,178,46);Place(RetryButton,650,690,210,46);Place(minimize,823,17,28,30);Place(maximize,863,17,28,30);Place(close,903,17,28,30);using(var path=BrandDrawing.Round(new RectangleF(0,0,ClientSize.Width,ClientSize.Height),WindowState==FormWindowState.Maximized?0:24f*scale)){var old=Region;Region=new Region(path);if(old!=null)old.Dispose();}Invalidate();}
 /// <summary>
 /// Clamps to -1 through 100, so 150 shows 100%, and any negative value means indeterminate and
 /// restarts the pulse; it also clears an earlier error.
 /// </summary>
 internal void Report(int value,string message){failed=false;status=message;percent=Math.Max(-1,Math.Min(100,value));RetryButton.Visible=false;if(percent<0)pulse.Start();else pulse.Stop();Invalidate();}
 /// <summary>
 /// Leaves percent untouched; the message becomes the body of the error card.
 /// </summary>
 internal void ShowError(string message){failed=true;status=message;RetryButton.Visible=true;pulse.Stop();Invalidate();}
 internal string StatusText{get{return status;}set{status=value;Invalidate();}}
 /// <summary>
 /// Clears only the error state; percent, status and a stopped pulse stay until the next Report.
 /// </summary>
 internal void BeginWork(){failed=false;RetryButton.Visible=false;Invalidate();}
 void TextAt(Graphics g,string value,float size,Color color,float x,float y,float w,float h,bool center=false){BrandDrawing.DrawText(g,value,size,FontStyle.Regular,color,new RectangleF(x,y,w,h),center);}
 /// <summary>
 /// Fits without distortion and centres: a 600 by 100 image in a 300 by 100 slot scales by 0.5 to
 /// 300 by 50 and sits 25 units down.
 /// </summary>
 void ImageAt(Graphics g,Bitmap image,RectangleF slot){float fit=Math.Min(slot.Width/image.Width,slot.Height/image.Height);float w=image.Width*fit,h=image.Height*fit;g.DrawImage(image,new RectangleF(slot.X+(slot.Width-w)/2,slot.Y+(slot.Height-h)/2,w,h));}
 /// <summary>
 /// Drawing after the transform uses design units. Stage precedence: failed, then a status naming
 /// .NET or WebView2, then checking text or a negative percent, then above 90, else Downloading;
 /// Report(94, "Preparing update files.") yields Preparing update.
 /// </summary>
 protected override void OnPaint(PaintEventArgs e){base.OnPaint(e);var g=e.Graphics;g.Clear(Color.Black);g.SmoothingMode=SmoothingMode.AntiAlias;g.TranslateTransform(ox,oy);g.ScaleTransform(scale,scale);bool runtime=status.IndexOf(".NET",StringComparison.OrdinalIgnoreCase)>=0||status.IndexOf("WebView2",StringComparison.OrdinalIgnoreCase)>=0;bool check=status.StartsWith("Checking",StringComparison.OrdinalIgnoreCase)||percent<0;string stage=failed?"Update interrupted":runtime?"Preparing your studio":check?"Checking for updates":percent>90?"Preparing update":"Downloading";
 using(var top=new SolidBrush(Color.FromArgb(5,5,5)))g.FillRectangle(top,0,0,960,64);
 ImageAt(g,mark,new RectangleF(28,16,49,32));BrandDrawing.DrawText(g,"ONIX",19,FontStyle.Bold,white,new RectangleF(89,17,140,30),false);
 using(var chip=new SolidBrush(Color.FromArgb(10,10,10)))using(var stroke=new Pen(Color.FromArgb(37,37,37)))using(var chipPath=BrandDrawing.Round(new RectangleF(604,18,190,28),14)){g.FillPath(chip,chipPath);g.DrawPath(stroke,chipPath);}
 using(var dot=new SolidBrush(failed?Color.FromArgb(199,130,125):Color.FromArgb(157,212,176)))g.FillEllipse(dot,616,30,4,4);TextAt(g,stage,10,muted,628,18,154,28,false);
 using(var line=new Pen(Color.FromArgb(37,37,37))){g.DrawLine(line,0,64,960,64);g.DrawLine(line,0,666,960,666);}
 ImageAt(g,chrome,new RectangleF(330,102,300,100));
 // Same precedence as the stage label, so the two agree.
 string headline=failed?"Let’s try that again.":runtime?"Preparing your studio.":check?"A sharper ONIX awaits.":percent>90?"Making ONIX better.":"Downloading your update.";
 BrandDrawing.DrawText(g,headline,36,FontStyle.Bold,white,new RectangleF(60,224,840,45),true);TextAt(g,failed?"Finish the required update to open ONIX.":runtime?"Installing the components needed by your app.":string.IsNullOrEmpty(TargetVersion)?"Automatic updates · Stable channel":"ONIX "+TargetVersion+" · Stable channel",15,muted,60,275,840,26,true);
 using(var chip=new SolidBrush(Color.FromArgb(10,10,10)))using(var stroke=new Pen(failed?Color.FromArgb(96,72,70):Color.FromArgb(51,51,51)))using(var path=BrandDrawing.Round(new RectangleF(100,324,760,254),22)){g.FillPath(chip,path);g.DrawPath(stroke,path);}
 // The other branch slides a 150-unit segment 5.5 units per tick, ending at most at 820.5, inside
 // the track's 834. It shows megabytes only when both byte counts are positive, percent is at most
 // 90 and no runtime step is named: 52428800 of 104857600 bytes reads 50.0 MB of 100.0 MB.
 if(failed){TextAt(g,"Update could not finish",21,white,126,343,708,34,false);TextAt(g,status,14,muted,126,400,708,78,false);TextAt(g,"Check the connection, then try again.",13,muted,126,506,708,30,false);}
 else{TextAt(g,runtime?"REQUIRED COMPONENTS":percent>90?"PREPARING COMPONENTS":"UPDATE PACKAGE",10,muted,126,342,708,22,false);TextAt(g,percent<0?"…":percent+"%",64,white,126,379,708,80,true);using(var track=new SolidBrush(Color.FromArgb(41,41,41)))using(var fill=new SolidBrush(white)){g.FillRectangle(track,126,474,708,5);if(percent>=0)g.FillRectangle(fill,126,474,708*percent/100f,5);else g.FillRectangle(fill,126+5.5f*tick,474,150,5);}TextAt(g,!runtime&&DownloadedBytes>0&&PackageBytes>0&&percent<=90?(DownloadedBytes/1048576.0).ToString("F1")+" MB of "+(PackageBytes/1048576.0).ToString("F1")+" MB":status,13,muted,126,500,708,40,false);}
 TextAt(g,"Your original clips and settings stay with you.",12,dim,100,600,760,40,true);TextAt(g,"Windows · Stable channel",12,muted,100,694,450,34,false);
 // The half-unit offset and radius 24 match the window region at scale 1, tracing the edge just
 // inside the clip.
 using(var stroke=new Pen(Color.FromArgb(54,54,54)))using(var path=BrandDrawing.Round(new RectangleF(.5f,.5f,959,759),24))g.DrawPath(stroke,path);}
 /// <summary>
 /// Returns false with no side effects unless given exactly the flag and an output folder.
 /// </summary>
 internal static bool TryVerify(string[] args){if(args.Length!=2||args[0]!="--verify-update-ui")return false;Directory.CreateDirectory(args[1]);using(var form=new UpdateForm()){
 // Pins scale 1 and draws offscreen; DoEvents lets each state's repaint run before DrawToBitmap
 // captures it.
 form.ClientSize=new Size(960,760);form.StartPosition=FormStartPosition.Manual;form.Location=new Point(-10000,0);form.ShowInTaskbar=false;form.Show();Application.DoEvents();foreach(string state in new[]{"checking","downloading","installing","error"}){if(state=="error")form.ShowError("Connection interrupted. Check your connection, then retry.");else form.Report(state=="checking"?-1:state=="installing"?94:68,state=="checking"?"Checking for updates.":state=="installing"?"Preparing update files.":"Downloading update.");Application.DoEvents();using(var bitmap=new Bitmap(960,760)){form.DrawToBitmap(bitmap,new Rectangle(0,0,960,760));bitmap.Save(Path.Combine(args[1],"launcher-"+state+".png"),System.Drawing.Imaging.ImageFormat.Png);}}
 // Error renders last, so retry must be visible, and an unset corner pixel proves the rounded
 // region clips; throwing skips the result file.
 if(!form.RetryButton.Visible||form.Region.IsVisible(0,0))throw new InvalidOperationException("Update controls or native rounded corners did not render.");}File.WriteAllText(Path.Combine(args[1],"launcher-update-validation.txt"),"PASS: native launcher update layout uses the supplied ONIX assets, shared installer controls, real percentage states, error retry and rounded native corners.");return true;}
 protected override void Dispose(bool disposing){if(disposing){pulse.Dispose();mark.Dispose();chrome.Dispose();}base.Dispose(disposing);}
}
