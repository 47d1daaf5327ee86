/*
 * An owner-drawn button on black, shared by the installer and the launcher windows: rounded, light
 * with dark text when primary, dark with a grey outline and light text otherwise, dimmed when
 * disabled. Glyph 1, 2 and 3 draw minimize, maximize and close marks instead of text.
 */
using System.Drawing; using System.Drawing.Drawing2D; using System.Windows.Forms;
internal sealed class SetupButton : Button {
 /// <summary>
 /// Multiplier for every drawing size, as ShortcutCheck.DesignScale.
 /// </summary>
 internal float DesignScale=1f;
 /// <summary>
 /// 0 draws Text; 1 minimize, 2 maximize, 3 close.
 /// </summary>
 internal int Glyph;
 readonly bool primary;
 internal SetupButton(string text,bool primary){this.primary=primary;Text=text;AccessibleName=text;Cursor=Cursors.Hand;SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);SetStyle(ControlStyles.SupportsTransparentBackColor,false);BackColor=Color.Black;UseVisualStyleBackColor=false;}
 protected override void OnPaintBackground(PaintEventArgs e){e.Graphics.Clear(Color.Black);}
 protected override void OnEnabledChanged(System.EventArgs e){base.OnEnabledChanged(e);Invalidate();}
 /// <summary>
 /// Disabled colours keep two fifths of each channel, so light 242 dims to 96.
 /// </summary>
 Color Dim(Color c){return Enabled?c:Color.FromArgb(c.R*2/5,c.G*2/5,c.B*2/5);}
 /// <summary>
 /// The shape is inset half a pixel and its corner radius is at least 8 units (10 for text), so the
 /// pixels just inside the control's corners stay black at every scale the windows use.
 /// </summary>
 protected override void OnPaint(PaintEventArgs e){var g=e.Graphics;g.Clear(Color.Black);g.SmoothingMode=SmoothingMode.AntiAlias;float k=DesignScale;Color ink=Dim(primary?Color.FromArgb(8,8,8):Color.FromArgb(242,242,242));
  using(var fill=new SolidBrush(Dim(primary?Color.FromArgb(242,242,242):Color.FromArgb(10,10,10))))using(var stroke=new Pen(Dim(primary?Color.FromArgb(242,242,242):Color.FromArgb(150,150,150)),k))using(var shape=BrandDrawing.Round(new RectangleF(.5f,.5f,Width-1,Height-1),(Glyph==0?10:8)*k)){g.FillPath(fill,shape);g.DrawPath(stroke,shape);}
  if(Glyph==0){BrandDrawing.DrawText(g,Text,14*k,primary?FontStyle.Bold:FontStyle.Regular,ink,new RectangleF(0,0,Width,Height),true);return;}
  // Each mark fits a 10-unit square at the centre.
  float x=Width/2f-5*k,y=Height/2f-5*k,s=10*k;using(var pen=new Pen(ink,1.2f*k)){if(Glyph==1)g.DrawLine(pen,x,y+s/2,x+s,y+s/2);else if(Glyph==2)g.DrawRectangle(pen,x,y,s,s);else{g.DrawLine(pen,x,y,x+s,y+s);g.DrawLine(pen,x+s,y,x,y+s);}}
 }
}
