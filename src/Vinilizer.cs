/*
 * Renders car paint previews with GDI+ into two shared static bitmaps and saves each one to the
 * temp folder. CreatePaintjob fills the paint target with a base colour, then draws each vinyl
 * line: it takes images and layout data from VinylContainer, bakes or applies per-layer tints, and
 * places, scales, rotates and mirrors each image from slider values. CreateDecals tiles decal
 * images into fixed slots on a separate target. SetQuality swaps both targets and the scale
 * factors between sizes, and each render method holds its own busy flag so that calls sharing a
 * target run one at a time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace NFSSABooster
{
    class Vinilizer
    {
        /// <summary>
        /// Layout space that vinyl positions from VinylContainer are given in; the RT_SCALE factors
        /// map it onto the square target, so at HIGH 768 * 4/3 = 1024 wide and 592 * 1024/592 =
        /// 1024 high.
        /// </summary>
        private const int RT_X = 768;
        private const int RT_Y = 592;
        /// <summary>
        /// These defaults match the HIGH case in SetQuality, so the initial targets and factors
        /// agree with the reported quality.
        /// </summary>
        private static VinilizerQuality _Quality = VinilizerQuality.HIGH;
        public static VinilizerQuality Quality { get { return _Quality; } }
        private static float RT_SCALEX = 4.0f / 3.0f;
        private static float RT_SCALEY = 1024.0f / RT_Y;
        /// <summary>
        /// Scales decal slot coordinates laid out for 512x512 onto the decal target: 1.0 for
        /// 512x512 and 0.5 for 256x256.
        /// </summary>
        private static float DRT_SCALE = 1.0f;
        private static Bitmap VinilizerRT = new Bitmap(1024, 1024);
        private static Bitmap DecalizerRT = new Bitmap(512, 512, PixelFormat.Format32bppArgb);
        /// <summary>
        /// Busy flags: 0 means free and 1 means held. They are taken through
        /// Interlocked.CompareExchange so that only one caller at a time draws into and saves each
        /// shared target.
        /// </summary>
        private static int VinilizerBusy = 0;
        private static int DecalizerBusy = 0;

        /// <summary>
        /// Disposes the current targets before replacing them. A render that still holds the old
        /// bitmaps while this runs would draw into disposed objects, so call it only when neither
        /// busy flag is set.
        /// </summary>
        public static void SetQuality(VinilizerQuality quality)
        {
            _Quality = quality;
            VinilizerRT.Dispose();
            DecalizerRT.Dispose();
            switch (quality)
            {
                // In each case RT_X*RT_SCALEX and RT_Y*RT_SCALEY equal the target side: VERY_HIGH
                // gives 768*8/3 = 2048 and 592*2048/592 = 2048.
                case VinilizerQuality.VERY_HIGH:
                    RT_SCALEX = 8.0f / 3.0f;
                    RT_SCALEY = 2048.0f / RT_Y;
                    DRT_SCALE = 1.0f;
                    VinilizerRT = new Bitmap(2048, 2048);
                    DecalizerRT = new Bitmap(512, 512, PixelFormat.Format32bppArgb);
                    break;
                case VinilizerQuality.HIGH:
                    RT_SCALEX = 4.0f / 3.0f;
                    RT_SCALEY = 1024.0f / RT_Y;
                    DRT_SCALE = 1.0f;
                    VinilizerRT = new Bitmap(1024, 1024);
                    DecalizerRT = new Bitmap(512, 512, PixelFormat.Format32bppArgb);
                    break;
                case VinilizerQuality.MEDIUM:
                    RT_SCALEX = 2.0f / 3.0f;
                    RT_SCALEY = 512.0f / RT_Y;
                    DRT_SCALE = 0.5f;
                    VinilizerRT = new Bitmap(512, 512);
                    DecalizerRT = new Bitmap(256, 256, PixelFormat.Format32bppArgb);
                    break;
            }
        }

        /// <summary>
        /// Reads space-separated decal names from lines[1]. Each name may be followed by ';' and an
        /// HSV triple 'h,s,v', and its position in the list picks the slot. A '0' leaves its slot
        /// empty.
        /// </summary>
        public static void CreateDecals(string[] lines)
        {
            while (Interlocked.CompareExchange(ref DecalizerBusy, 1, 0) != 0) Thread.Sleep(1);
            // The loop above waits in 1 ms sleeps until the flag is taken; the finally below
            // releases it even when parsing or drawing throws.
            try
            {
            string[] t = lines[1].Split(' ');
			DecalizerRT.MakeTransparent(Color.Transparent);
            using (Graphics graphics = Graphics.FromImage(DecalizerRT))
            {
				// The target is reused, so clearing it to transparent wipes the decals from the
				// previous call.
				graphics.Clear(Color.Transparent);
                for (int i = 0; i < t.Length; i++)
                {
					string decal = t[i];
                    if (decal != "0")
                    {
                        float x = 0;
                        float y = 0;

						// Default tint: H=180, S=0, V=9 gives saturation 0 and value 1 in
						// FromStringHSV, so R=G=B=1 and the decal keeps its own colours.
						string rgb = "180,0,9";
						if (decal.IndexOf(';') != -1)
						{
							rgb = decal.Split(';')[1];
							decal = decal.Split(';')[0];
						}
						
						
						string[] triple = rgb.Split(',');
						fRGB color = fRGB.FromStringHSV(triple[0], triple[1], triple[2]);
						
						ImageAttributes imageAttributes = new ImageAttributes();
						// The diagonal matrix multiplies each channel by the tint and keeps alpha;
						// the zero last row adds no offset.
						imageAttributes.SetColorMatrix(new ColorMatrix(new float[][] {
						new float[]{color.R, 0, 0, 0, 0},
						new float[]{0, color.G, 0, 0, 0},
						new float[]{0, 0, color.B, 0, 0},
						new float[]{0, 0, 0, 1, 0},
						new float[]{0, 0, 0, 0, 0}}));

                        // Slots 12 and 13 span the full width: the same decal is drawn twice, at x
                        // 0 and x 256, on rows y 384 and y 448.
                        if (i == 12 || i == 13)
                        {
                            y = 384;
							if (i == 13) y += 64;
							
							graphics.DrawImage(VinylContainer.GetDecal(decal), new Rectangle((int)(x), (int)(y*DRT_SCALE), (int)(256*DRT_SCALE), (int)(64*DRT_SCALE)), 0, 0, 256, 64, GraphicsUnit.Pixel, imageAttributes);
							graphics.DrawImage(VinylContainer.GetDecal(decal), new Rectangle((int)((x+256)*DRT_SCALE), (int)(y*DRT_SCALE), (int)(256*DRT_SCALE), (int)(64*DRT_SCALE)), 0, 0, 256, 64, GraphicsUnit.Pixel, imageAttributes);
                        }
                        else
                        {
                            // Slot layout on a 512x512 grid of 256x64 cells: 0-3 fill the left
                            // column at y 0 to 192, 4-7 the right column, 8-9 the left column at y
                            // 256 and 320, and 10-11 the right column at y 256 and 320. Indices
                            // above 13 match no branch and draw at 0,0.
                            if (i <= 3)
                            {
                                y = i * 64;
                            }
                            else if (i <= 7)
                            {
                                y = (i - 4) * 64;
                                x = 256;
                            }
                            else if (i <= 9)
                            {
                                y = (i - 8) * 64 + 256;
                            }
                            else if (i <= 11)
                            {
                                y = (i - 10) * 64 + 256;
                                x = 256;
                            }
							
							// The source rectangle is always 0,0,256,64 in pixels, so a larger
							// decal image is cropped to that area; the destination is scaled by
							// DRT_SCALE.
							graphics.DrawImage(VinylContainer.GetDecal(decal), new Rectangle((int)(x*DRT_SCALE), (int)(y*DRT_SCALE), (int)(256*DRT_SCALE), (int)(64*DRT_SCALE)), 0, 0, 256, 64, GraphicsUnit.Pixel, imageAttributes);
                        }
                        imageAttributes.Dispose();
                    }
                }
            }
            // Saved as PNG to keep the alpha channel. The save happens before the flag is
            // released, so another call cannot redraw the target mid-save.
            DecalizerRT.Save(BPath.GetTemp("") + "DecalizerRT.png", ImageFormat.Png);
            }
            finally
            {
                DecalizerBusy = 0;
            }
        }

        /// <summary>
        /// Expects the crew value in lines[1] and the base HSV 'h s v' in lines[2]. From lines[3]
        /// on, each line is one vinyl as 'name;c0 c1 c2 c3 c4;colour colour ...', where each colour
        /// is 'h,s,v,alpha' with alpha in percent.
        /// </summary>
        public static void CreatePaintjob(string[] lines)
        {
            while (Interlocked.CompareExchange(ref VinilizerBusy, 1, 0) != 0) Thread.Sleep(1);
            try
            {
            string w = lines[1];
			string[] t = lines[2].Split(' ');
			fRGB color = fRGB.FromStringHSV(t[0], t[1], t[2]);
            using (Graphics graphics = Graphics.FromImage(VinilizerRT))
            {
                // FromStringHSV gives components in 0..1, which are scaled here to 0..255;
                // Color.FromArgb throws for a V above 9, since that yields components above 255.
                using (SolidBrush backgroundBrush = new SolidBrush(Color.FromArgb((int)(color.R*255), (int)(color.G*255), (int)(color.B*255))))
                {
                    // Fills 2048x2048, the largest target size; smaller targets simply clip.
                    graphics.FillRectangle(backgroundBrush, 0, 0, 2048, 2048);
                }
                for (int i = 3; i < lines.Length; i++)
                {
                    string s = lines[i];
                    string vinyl = s.Split(';')[0];
                    string[] coords = s.Split(';')[1].Trim().Split(' ');
                    string[] color2 = s.Split(';')[2].Trim().Split(' ');
					
					// Crew logos are skipped when the crew value is 'false' or 'nil'.
					if (vinyl.StartsWith("CREWLOGO") && (w == "false" || w == "nil")) continue;

                    // Slider values map to -1..1: dividing by 150 and subtracting 1 maps 0..300,
                    // so 225 gives 0.5. b divides by 180 instead, so 0..360 gives -1..1 for
                    // rotation.
                    float x = ((Convert.ToSingle(coords[0]) / 150.0f) - 1.0f);
                    float y = ((Convert.ToSingle(coords[1]) / 150.0f) - 1.0f);
                    float z = ((Convert.ToSingle(coords[2]) / 150.0f) - 1.0f);
                    float a = ((Convert.ToSingle(coords[3]) / 150.0f) - 1.0f);
                    float b = ((Convert.ToSingle(coords[4]) / 180.0f) - 1.0f);

                    Vinylnfo info;
					if (vinyl.StartsWith("CREWLOGO"))
						VinylContainer.GetCrewVinyl(vinyl, w, out info);
					else
						VinylContainer.GetVinyl(vinyl, out info);
					
                    // Runtime tint path: slot 1 holds the source image and slot 0 is rebuilt on
                    // each call with the chosen colours baked in, after the previous result is
                    // disposed.
                    if (info.usevd)
                    {
                        if (info.layers[0] != null)
                        {
                            info.layers[0].Dispose();
                            info.layers[0] = null;
                        }
                        // The source's red and green weight the first and second colours. Example
                        // with the first colour at alpha 100: a pixel with red 255, green 0 and
                        // alpha 255 becomes alpha 255 in exactly the first colour. All sums are
                        // clamped at 1.
                        if (info.coloring == 1)
                        {
							string[] baserg = color2[0].Split(',');
							string[] alphargb = color2[1].Split(',');
							fRGB baser = fRGB.FromStringHSV(baserg[0], baserg[1], baserg[2]);
							fRGB alphar = fRGB.FromStringHSV(alphargb[0], alphargb[1], alphargb[2]);
							float baseralpha = (Convert.ToSingle(baserg[3]) / 100);
							float alpharalpha = (Convert.ToSingle(alphargb[3]) / 100);
                            Bitmap tinted = new Bitmap(info.layers[1]);
							// Locking as Format32bppArgb fixes the byte order B, G, R, A within
							// each pixel, which the indices below rely on.
							BitmapData bits = tinted.LockBits(new Rectangle(0, 0, tinted.Width, tinted.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
							unsafe
							{
								byte* ptr = (byte*)bits.Scan0.ToPointer();
								float originalAlpha = 0;
								float red = 0;
								float green = 0;
								for (int h = 0; h < bits.Height; h++)
								{
									for (int j = 0; j < bits.Width; j++)
									{
										// Rows are offset by Stride rather than Width*4 because
										// rows may be padded.
										byte* pixel = ptr + (h * bits.Stride) + (j * 4);
										originalAlpha = (pixel[3] / 255.0f);
										red = (pixel[2] / 255.0f);
										green = (pixel[1] / 255.0f);
										pixel[3] = (byte)((Math.Min(((red*baseralpha)+(green*alpharalpha))*originalAlpha, 1.0f))*255);
										pixel[2] = (byte)(Math.Min(((red*baser.R)+(green*alphar.R)), 1.0f)*255);
										pixel[1] = (byte)(Math.Min(((red*baser.G)+(green*alphar.G)), 1.0f)*255);
										pixel[0] = (byte)(Math.Min(((red*baser.B)+(green*alphar.B)), 1.0f)*255);
									}
								}
							}
							tinted.UnlockBits(bits);
                            info.layers[0] = tinted;
                        }
                        else if (info.coloring == 2)
                        {
							// Same as the two-colour case, with the blue channel weighting a third
							// colour.
							string[] baserg = color2[0].Split(',');
							string[] alphargb = color2[1].Split(',');
							string[] bluergb = color2[2].Split(',');
							fRGB baser = fRGB.FromStringHSV(baserg[0], baserg[1], baserg[2]);
							fRGB alphar = fRGB.FromStringHSV(alphargb[0], alphargb[1], alphargb[2]);
							fRGB bluer = fRGB.FromStringHSV(bluergb[0], bluergb[1], bluergb[2]);
							float baseralpha = (Convert.ToSingle(baserg[3]) / 100);
							float alpharalpha = (Convert.ToSingle(alphargb[3]) / 100);
							float blueralpha = (Convert.ToSingle(bluergb[3]) / 100);
                            Bitmap tinted = new Bitmap(info.layers[1]);
							BitmapData bits = tinted.LockBits(new Rectangle(0, 0, tinted.Width, tinted.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
							unsafe
							{
								byte* ptr = (byte*)bits.Scan0.ToPointer();
								float originalAlpha = 0;
								float red = 0;
								float green = 0;
								float blue = 0;
								for (int h = 0; h < bits.Height; h++)
								{
									for (int j = 0; j < bits.Width; j++)
									{
										byte* pixel = ptr + (h * bits.Stride) + (j * 4);
										originalAlpha = (pixel[3] / 255.0f);
										red = (pixel[2] / 255.0f);
										green = (pixel[1] / 255.0f);
										blue = (pixel[0] / 255.0f);
										pixel[3] = (byte)((Math.Min(((red*baseralpha)+(green*alpharalpha)+(blue*blueralpha))*originalAlpha, 1.0f))*255);
										pixel[2] = (byte)(Math.Min(((red*baser.R)+(green*alphar.R)+(blue*bluer.R)), 1.0f)*255);
										pixel[1] = (byte)(Math.Min(((red*baser.G)+(green*alphar.G)+(blue*bluer.G)), 1.0f)*255);
										pixel[0] = (byte)(Math.Min(((red*baser.B)+(green*alphar.B)+(blue*bluer.B)), 1.0f)*255);
									}
								}
							}
							tinted.UnlockBits(bits);
                            info.layers[0] = tinted;
                        }
                        // Tint and alpha are already baked into slot 0, so its draw below uses a
                        // white, opaque matrix: S=0 and V=9 give R=G=B=1, and alpha 100/100 = 1.
                        color2[0] = "180,0,9,100";
                    }

                    // Box in target pixels: the position is the layout position times RT_SCALE,
                    // and the size is the layer image size times the vinyl's display scale and
                    // RT_SCALE.
                    float lx = info.posx * RT_SCALEX;
                    float ly = info.posy * RT_SCALEY;
                    float sx = info.sizew;
                    float sy = info.sizeh;
                    float wx = sx * info.dscalex * RT_SCALEX;
                    float wy = sy * info.dscaley * RT_SCALEY;

                    // Translation moves the box by up to transx/transy layout units either way as
                    // x and y go from -1 to 1.
                    lx += info.transx * RT_SCALEX * x;
                    ly += info.transy * RT_SCALEY * y;

                    float scx = info.scalex;
                    float scy = info.scaley;
                    // When shrinking, the scale is capped at 100 so that for z down to -1 the
                    // change xd stays at or above -wx and the width does not go below zero.
                    if (z < 0) scx = Math.Min(scx, 100);
                    if (a < 0) scy = Math.Min(scy, 100);

                    // Example: wx 100, scx 200 and z 0.5 give xd 100 and width 200, and lx moves
                    // back 50 so the box grows around its centre.
                    float xd = (wx * (scx / 100)) * z;
                    float yd = (wy * (scy / 100)) * a;
                    wx += xd;
                    wy += yd;

                    lx -= xd / 2;
                    ly -= yd / 2;

                    // The final angle is defrot plus up to rotate degrees either way, depending on
                    // b.
                    float rr = info.rotate * b;
					rr = info.defrot + rr;

                    for (int u = 0; u < info.layers.Length; u++)
                    {
                        // Tinted vinyls draw only the baked slot 0; slot 1 is the untinted source.
                        if (info.usevd && u > 0) continue;

                        if (info.layers[u] != null)
                        {
							// Layer u uses colour u, so color2 needs at least as many entries as
							// there are layers.
							string[] rgb = color2[u].Split(',');
							fRGB col = fRGB.FromStringHSV(rgb[0], rgb[1], rgb[2]);
							float alpha = (Convert.ToSingle(rgb[3]) / 100);
							
							ImageAttributes imageAttributes = new ImageAttributes();
							imageAttributes.SetColorMatrix(new ColorMatrix(new float[][] {
							new float[]{col.R, 0, 0, 0, 0},
							new float[]{0, col.G, 0, 0, 0},
							new float[]{0, 0, col.B, 0, 0},
							new float[]{0, 0, 0, alpha, 0},
							new float[]{0, 0, 0, 0, 0}}));
							
							if (info.mirroring == 0)
                            {
								// Rotates about the box centre. ResetTransform after each draw
								// keeps the transforms from stacking.
								graphics.TranslateTransform(lx + (wx / 2), ly + (wy / 2));
								graphics.RotateTransform(rr);
								graphics.DrawImage(info.layers[u], new Rectangle((int)(-wx/2), (int)(-wy/2), (int)wx, (int)wy), 0, 0, sx, sy, GraphicsUnit.Pixel, imageAttributes);
								graphics.ResetTransform();
							}
							else if (info.mirroring == 1)
							{
								// Target height H = RT_Y*RT_SCALEY. The first copy is shifted down
								// by H/2 and the second is placed as its reflection about y = H/2:
								// with H 1024, ly 100 and wy 50, the first spans 612..662 and the
								// second 362..412.
								float firstY = ly + (RT_Y * RT_SCALEY / 2.0f);
								float mirroredY = firstY - (RT_Y * RT_SCALEY / 2.0f);
								mirroredY = (RT_Y * RT_SCALEY / 2.0f) - mirroredY - wy;
								
								graphics.TranslateTransform(lx + (wx / 2), firstY + (wy / 2));
								graphics.RotateTransform(rr);
								graphics.DrawImage(info.layers[u], new Rectangle((int)(-wx/2), (int)(-wy/2), (int)wx, (int)wy), 0, 0, sx, sy, GraphicsUnit.Pixel, imageAttributes);
								graphics.ResetTransform();
								
								graphics.TranslateTransform(lx + (wx / 2), mirroredY + (wy / 2));
								graphics.RotateTransform(-rr);
								// A negative height with the top at +wy/2 flips the image
								// vertically, and the rotation is negated to match the reflection.
								graphics.DrawImage(info.layers[u], new Rectangle((int)(-wx/2), (int)(wy/2), (int)wx, (int)-wy), 0, 0, sx, sy, GraphicsUnit.Pixel, imageAttributes);
								graphics.ResetTransform();
							}
							else if (info.mirroring == 2)
							{
								float firstY = ly + (RT_Y * RT_SCALEY / 2.0f);
								float mirroredY = firstY - (RT_Y * RT_SCALEY / 2.0f);
								mirroredY = (RT_Y * RT_SCALEY / 2.0f) - mirroredY - wy;
								
								graphics.TranslateTransform(lx + (wx / 2), firstY + (wy / 2));
								graphics.RotateTransform(rr);
								graphics.DrawImage(info.layers[u], new Rectangle((int)(-wx/2), (int)(-wy/2), (int)wx, (int)wy), 0, 0, sx, sy, GraphicsUnit.Pixel, imageAttributes);
								graphics.ResetTransform();
								
								graphics.TranslateTransform(lx + (wx / 2), mirroredY + (wy / 2));
								// Here the second copy is not flipped but turned by 180 - rr about
								// its centre.
								graphics.RotateTransform(180.0f-rr);
								graphics.DrawImage(info.layers[u], new Rectangle((int)(-wx/2), (int)(-wy/2), (int)wx, (int)wy), 0, 0, sx, sy, GraphicsUnit.Pixel, imageAttributes);
								graphics.ResetTransform();
							}

                            imageAttributes.Dispose();
                        }
                    }
                }
            }
            // Saved as BMP while the busy flag is still held.
            VinilizerRT.Save(BPath.GetTemp("") + "VinilizerRT.bmp", ImageFormat.Bmp);
            }
            finally
            {
                VinilizerBusy = 0;
            }
        }
    }
}
