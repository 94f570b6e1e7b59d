/*
 * Describes one vinyl: its layout numbers from the data file, its colouring and mirroring modes,
 * and its layer images. Load fills the layers for the mode in use and records the image size, and
 * Unload disposes them. For colouring modes 1 and 2, ExtractIHaveTo writes per-channel mask images
 * to disk before Load reads them. A loaded flag makes repeated Load and Unload calls do nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Linq;

namespace NFSSABooster
{
    class Vinylnfo
    {
        public string name;
        public int posx; // The X cordinate of the vinyl.
        public int posy; // The Y cordinate of the vinyl.
        public float dscalex; // Displays the width percentage of the full area taken up by the vinyl.
        public float dscaley; // Displays the height percentage of the full area taken up by the vinyl.
        /// <summary>
        /// 1 and 2 split the image into two or three colourable masks; any other value draws the
        /// single layer as it is.
        /// </summary>
        public int coloring;
        public int mirroring; // 0: original, 1: vertical mirror, 2: both hood mirror.
        public int transx; // The X cordinate, where the logo rotates and translates.
        public int transy; // The Y cordinate, where the logo rotates and translates.
		public int scalex;
		public int scaley;
        public int rotate;
		public int defrot;
		/// <summary>
		/// Pixel size of the layer that Load treats as the source; used as the source rectangle
		/// when drawing.
		/// </summary>
		public int sizew;
		public int sizeh;
		bool loaded;
        public Image[] layers; // Layers, max 3.
        /// <summary>
        /// Set by ExtractIHaveTo for names in VinylContainer.UseVD; such an image is tinted on each
        /// render instead of being split into masks.
        /// </summary>
        public bool usevd;
		
		public void Load()
		{
			if (loaded)
				return;
			// Crew logos arrive with their layer already set by GetCrewVinyl, so only the size is
			// read.
			if (name.StartsWith("CREWLOGO"))
			{
                sizew = layers[0].Width;
                sizeh = layers[0].Height;
				loaded = true;
				return;
			}
			if (coloring == 1 && !usevd)
			{
				// ExtractIHaveTo writes the masks as files 1 to 3 in a temp folder named by the
				// MD5 of the vinyl name.
				string tempfolder = BPath.GetTemp(@"cc\" + Utility.GetMD5(name) + @"\");
				layers = new Image[] { 
				VinylContainer.GetImageFromBytes(File.ReadAllBytes(tempfolder+"1")), 
				VinylContainer.GetImageFromBytes(File.ReadAllBytes(tempfolder+"2")) };
			}
			else if (coloring == 2 && !usevd)
			{
				string tempfolder = BPath.GetTemp(@"cc\" + Utility.GetMD5(name) + @"\");
				layers = new Image[] { 
				VinylContainer.GetImageFromBytes(File.ReadAllBytes(tempfolder+"1")), 
				VinylContainer.GetImageFromBytes(File.ReadAllBytes(tempfolder+"2")),
				VinylContainer.GetImageFromBytes(File.ReadAllBytes(tempfolder+"3")) };
			}
			else
			{
				if (usevd)
				{
					// Slot 0 stays null here; Vinilizer fills it with a tinted copy of slot 1 on
					// each render.
					layers = new Image[] { 
					null,
					VinylContainer.GetImageFromPack(name+".layer1") };
					sizew = layers[1].Width;
					sizeh = layers[1].Height;
					loaded = true;
					return;
				}
				layers = new Image[] { 
				VinylContainer.GetImageFromPack(name+".layer1") };
			}
			sizew = layers[0].Width;
			sizeh = layers[0].Height;
			loaded = true;
		}

        /// <summary>
        /// Only a loaded vinyl releases its images, and layers stays null until the next Load.
        /// </summary>
        public void Unload()
        {
			if (loaded)
			{
				for (int i = 0; i < layers.Length; i++)
				{
					if (layers[i] != null)
					{
						layers[i].Dispose();
						layers[i] = null;
					}
				}
				layers = null;
				loaded = false;
			}
        }

        public void ExtractIHaveTo()
        {
            if (coloring == 1 || coloring == 2)
            {
                // UseVD names need no masks.
                if (VinylContainer.UseVD.Contains(name))
                {
                    usevd = true;
                    return;
                }

                byte[] entirefile = VinylContainer.GetImageBytesFromPack(name + ".layer1");
                string md5 = Utility.GetMD5(entirefile);
                string tempfolder = BPath.GetTemp(@"cc\" + Utility.GetMD5(name) + @"\");
                // The file named "0" holds the MD5 of the source image. It is written after the
                // layers, so a run that stops partway leaves no matching marker and extracts again.
                if (File.Exists(tempfolder+"0") && File.ReadAllText(tempfolder+"0") == md5)
                {
                    return;
                }

                Console.WriteLine("Extracting R/G/B colors for " + name + "...");
                Bitmap b = (Bitmap)VinylContainer.GetImageFromBytes(entirefile);
                // Makes coloring + 1 masks: two for mode 1 and three for mode 2.
                Bitmap[] ba = new Bitmap[coloring + 1];
                for (int i = 0; i <= coloring; i++)
                {
                    ba[i] = new Bitmap(b.Width, b.Height, PixelFormat.Format32bppArgb);
                }

                for (int w = 0; w < b.Width; w++)
                {
                    for (int h = 0; h < b.Height; h++)
                    {
                        Color c = b.GetPixel(w, h);
                        if (coloring == 1)
                        {
                            // Each mask is white, with alpha equal to the channel scaled by the
                            // pixel's alpha: R 200 at A 128 gives 200*128/255 = 100 in integer
                            // division. At draw time the colour matrix turns the white into the
                            // chosen colour.
                            ba[0].SetPixel(w, h, Color.FromArgb(SineAlpha(c.R * c.A / 255), 255, 255, 255));
                            ba[1].SetPixel(w, h, Color.FromArgb(SineAlpha(c.G * c.A / 255), 255, 255, 255));
                        }
                        else if (coloring == 2)
                        {
                            ba[0].SetPixel(w, h, Color.FromArgb(SineAlpha(c.R * c.A / 255), 255, 255, 255));
                            ba[1].SetPixel(w, h, Color.FromArgb(SineAlpha(c.G * c.A / 255), 255, 255, 255));
                            ba[2].SetPixel(w, h, Color.FromArgb(SineAlpha(c.B * c.A / 255), 255, 255, 255));
                        }
                    }
                }

                b.Dispose();
                b = null;
                for (int i = 0; i <= coloring; i++)
                {
                    ba[i].Save(tempfolder+(i+1).ToString(), ImageFormat.MemoryBmp);
                    ba[i].Dispose();
                }
                File.WriteAllText(tempfolder+"0", md5, Encoding.ASCII);

            }
        }

        private int SineAlpha(int a)
        {
			  return a;
        }
    }
}
