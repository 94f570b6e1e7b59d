/*
 * Holds the pack readers and caches that feed the paint renderer: vinyl layout data parsed from a
 * data file in one pack, decal images loaded on demand from another, and crew logo vinyls built
 * from files in the game's cache folder. Initialize must run before any getter, because the
 * dictionaries and readers are created there. DeInitialize disposes the cached images and readers
 * and allows a later Initialize. Images are decoded into 32bpp ARGB bitmaps through
 * GetImageFromBytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace NFSSABooster
{
    class VinylContainer
    {
        /// <summary>
        /// DATA PACKS
        /// </summary>
        static PackReader vinylsPack;
        static PackReader decalsPack;
        /// <summary>
        /// Keyed by vinyl name; a crew logo is added under name + '_' + crew.
        /// </summary>
        static Dictionary<string, Vinylnfo> Vinyls;
        /// <summary>
        /// Decoded decals are kept until DeInitialize, so callers may draw with them but must not
        /// dispose them.
        /// </summary>
        static Dictionary<string, Image> Decals;

        /// <summary>
        /// Initialize container.
        /// </summary>
        static bool _initialized = false;
        public static void Initialize()
        {
			// Repeated calls are ignored until DeInitialize clears the flag.
			if (_initialized)
				return;
			Console.WriteLine("Initializing VinylContainer...");
            Vinyls = new Dictionary<string, Vinylnfo>();
            Decals = new Dictionary<string, Image>();
            // Open and cache vinyls.pack
            Console.WriteLine("Caching vinyls.pack...");
			// Both packs are read from copies in the temp folder. Overwrite is on, so each
			// Initialize refreshes the copy.
			File.Copy(BPath.GetNFSSA(@"ngui-dprvd\")+@"vinyls.pack", BPath.GetTemp("")+"vinyls.pack", true);
            // Read data file
            Console.WriteLine("Reading datafile...");
            vinylsPack = new PackReader(BPath.GetTemp("")+"vinyls.pack");
            // DATAFILE is ASCII text with one vinyl per line: the name, ';', then 12
            // space-separated numbers.
            string[] sa = Encoding.ASCII.GetString(vinylsPack.GetFile("DATAFILE")).Trim().Split('\n');
            foreach (string s in sa)
            {
                string name = s.Split(';')[0];
                string[] data = s.Split(';')[1].Split(' ');
                // The two display scales accept ',' or '.' as the decimal separator, because ','
                // is replaced and the value parsed with the invariant culture; the integers are
                // parsed with the current culture.
                Vinylnfo v = new Vinylnfo()
                {
                    name = name,
                    posx = Convert.ToInt32(data[0]),
                    posy = Convert.ToInt32(data[1]),
                    dscalex = Convert.ToSingle(data[2].Replace(',', '.'), CultureInfo.InvariantCulture),
                    dscaley = Convert.ToSingle(data[3].Replace(',', '.'), CultureInfo.InvariantCulture),
                    coloring = Convert.ToInt32(data[4]),
                    mirroring = Convert.ToInt32(data[5]),
                    transx = Convert.ToInt32(data[6]),
                    transy = Convert.ToInt32(data[7]),
                    scalex = Convert.ToInt32(data[8]),
                    scaley = Convert.ToInt32(data[9]),
                    rotate = Convert.ToInt32(data[10]),
					defrot = Convert.ToInt32(data[11])
                };
                // Colouring modes 1 and 2 need per-channel masks or the runtime tint flag before
                // Load runs.
                if (v.coloring == 1 || v.coloring == 2)
                {
                    v.ExtractIHaveTo();
                }
                // Dictionary.Add throws on a repeated name, which stops Initialize.
                Vinyls.Add(name, v);
            }
            // Cache decals.pack
            Console.WriteLine("Caching decals.pack...");
			File.Copy(BPath.GetNFSSA(@"ngui-dprvd\")+@"decals.pack", BPath.GetTemp("")+"decals.pack", true);
            decalsPack = new PackReader(BPath.GetTemp("")+"decals.pack");
            Console.WriteLine("VinylContainer initialized.");
            _initialized = true;
        }

        /// <summary>
        /// Must follow Initialize, since the dictionaries and readers are null otherwise. Vinyls
        /// are unloaded rather than disposed, because each one holds its own layer images.
        /// </summary>
        public static void DeInitialize()
        {
            foreach (var kvp in Vinyls)
            {
                kvp.Value.Unload();
            }
            Vinyls.Clear();
            Vinyls = null;
            vinylsPack.Dispose();
            vinylsPack = null;

            foreach (var kvp in Decals)
            {
                kvp.Value.Dispose();
            }
            Decals.Clear();
            Decals = null;
            decalsPack.Dispose();
            decalsPack = null;
            // A forced collection lets finalizers release image and file handles now.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            _initialized = false;
        }

        public static byte[] GetImageBytesFromPack(string name)
        {
            return vinylsPack.GetFile(name);
        }

        /// <summary>
        /// Always returns 32bpp ARGB, which the LockBits tint loops rely on. Other formats are
        /// redrawn into a new bitmap, pixel for pixel. GDI+ reads the stream for as long as the
        /// image lives, so a returned 32bpp image keeps its stream open.
        /// </summary>
        public static Image GetImageFromBytes(byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            Bitmap i = (Bitmap)Image.FromStream(stream);
            if (i.PixelFormat == PixelFormat.Format32bppArgb) return i;
            Bitmap b = new Bitmap(i.Width, i.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(b))
            {
                graphics.DrawImage(i, 0, 0, i.Width, i.Height);
            }
            i.Dispose();
            stream.Dispose();
            return b;
        }

        public static Image GetImageFromPack(string name)
        {
            return GetImageFromBytes(GetImageBytesFromPack(name));
        }

        public static void GetVinyl(string name, out Vinylnfo vinyl)
        {
            // Throws KeyNotFoundException for a name that is not in the data file; Load does
            // nothing once the vinyl is loaded.
            vinyl = Vinyls[name];
            vinyl.Load();
        }

        public static Image GetDecal(string name)
        {
            // The first request decodes and caches the decal; later requests return the same Image
            // object.
            if (Decals.ContainsKey(name))
            {
                return Decals[name];
            }
            else
            {
                Decals.Add(name, GetImageFromBytes(decalsPack.GetFile(name)));
                return Decals[name];
            }
        }

        #region CREW
        /// <summary>
        /// Names listed here that have colouring 1 or 2 skip mask extraction and are tinted at
        /// render time instead (usevd).
        /// </summary>
        public static string[] UseVD = { "Body Gradient", "Body Leafs", "Body Vintage", "Shapes Square Gradient Side", "Shapes Square Gradient Hood",
        "Shapes Oval Gradient Side", "Shapes Oval Gradient Hood", "Manufacturer Hood clisco", "Manufacturer Hood haltech", "Manufacturer Hood motec",
        "Manufacturer Hood motul", "Manufacturer Side clisco", "Manufacturer Side haltech", "Manufacturer Side motec", "Manufacturer Side motul",
        "Misc Side 22", "Shapes Hood 11", "Shapes Hood 13", "Shapes Hood 15", "Shapes Hood 1", "Shapes Side 17", "Shapes Side 19", "Shapes Side 4",
        "Shapes Side 6", "Shapes Side 9" };
        #endregion

        #region GETCREWVINYL
        /// <summary>
        /// Built once for each pair of name and crew, then served from Vinyls; a changed logo file
        /// under the same crew value is not reread until DeInitialize.
        /// </summary>
        public static void GetCrewVinyl(string name, string crew, out Vinylnfo vinyl)
        {
            string newName = name + "_" + crew;
            if (Vinyls.ContainsKey(newName))
            {
                vinyl = Vinyls[newName];
                return;
            }
            vinyl = new Vinylnfo()
            {
                name = newName,
            };
            // CREWLOGOHOOD gets a single hood placement; any other name gets the side placement,
            // mirrored with mode 2. Colouring 3 skips both mask extraction and runtime tinting.
            switch (name)
            {
                case "CREWLOGOHOOD":
                    vinyl.posx = 150;
                    vinyl.posy = 193;
                    vinyl.dscalex = 0.80f;
                    vinyl.dscaley = 0.80f;
                    vinyl.coloring = 3;
                    vinyl.mirroring = 0;
                    vinyl.transx = 450;
                    vinyl.transy = 250;
                    vinyl.scalex = 200;
                    vinyl.scaley = 200;
                    vinyl.rotate = 180;
					vinyl.defrot = 90;
                    break;
                default:
                    vinyl.posx = 340;
                    vinyl.posy = 116;
                    vinyl.dscalex = 0.33f;
                    vinyl.dscaley = 0.29f;
                    vinyl.coloring = 3;
                    vinyl.mirroring = 2;
                    vinyl.transx = 350;
                    vinyl.transy = 160;
                    vinyl.scalex = 200;
                    vinyl.scaley = 200;
                    vinyl.rotate = 180;
					vinyl.defrot = 0;
                    break;
            }
            while (Utility.IsFileLocked(BPath.GetNFSSA(@"ngui-cache\cl\") + crew)) Thread.Sleep(1);
            // The loop above waits in 1 ms steps until the crew logo file, named by the crew
            // value, is no longer locked; the file is then decoded as the only layer.
            vinyl.layers = new Image[] { GetImageFromBytes(File.ReadAllBytes(BPath.GetNFSSA(@"ngui-cache\cl\") + crew)) };
            Vinyls.Add(newName, vinyl);
            // For the CREWLOGO names that Vinilizer passes, Load only reads the size of this
            // layer.
            vinyl.Load();
        }
        #endregion
    }
}
