/*
 * Loads the brand images that each program carries as embedded resources.
 */
using System.Drawing; using System.IO; using System.Reflection;
internal static class BrandAssets {
 /// <summary>
 /// Returns a new Bitmap the caller disposes, copied so it does not depend on the resource stream.
 /// A missing resource raises InvalidDataException, as Setup.Payload does.
 /// </summary>
 internal static Bitmap Image(string name){Stream s=Assembly.GetExecutingAssembly().GetManifestResourceStream(name);if(s==null)throw new InvalidDataException("Missing "+name+".");using(s)using(var image=System.Drawing.Image.FromStream(s))return new Bitmap(image);}
}
