/*
 * Applies a square, odd-sized mask to the ColorRGBA cell attribute of an input RegGrid2D and
 * outputs a new grid of the same size. Each output pixel is the mask-weighted sum of red, green
 * and blue over the neighbourhood centred on that pixel.
 */
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization; 

namespace Examples
{
	/// <summary>
	/// Convolution
	/// </summary>
	[ModuleInfo("Jane Doe", "Module performs a convolution of a image.")]
	[PortInfo("Image", "An image, with which a convolution going to be performed.")]
	[PortInfo("Mask", "Input convolution mask.")]
	[PortInfo("Result", "Resulting image.")]
	public class Convolution : Module
	{
		public Convolution() : base()
		{
			AddInPort("Mask", typeof(UniformDataArray2D));
			AddInPort("Image", typeof(RegGrid2D));
			AddOutPort("Result", typeof(RegGrid2D));

		}

		public override void Execute()
		{
			int x, y;

			UniformDataArray2D mask = (UniformDataArray2D) GetInput("Mask");
			RegGrid2D img = (RegGrid2D) GetInput("Image");
			RegGrid2D res = new RegGrid2D(img.Width, img.Height);
			UniformDataArray2D ista = (UniformDataArray2D) ( 
				img.GetCellAttrs(typeof(ColorRGBA).Name) );
			UniformDataArray2D resta = new UniformDataArray2D(typeof(ColorRGBA), img.Width, img.Height);
			res.AddCellAttrs(typeof(ColorRGBA).Name, resta);


			// Rejects non-square or even-sized masks so the mask has one centre cell; 3x3 or 5x5
			// passes, 4x4 throws.
			if (mask.Width != mask.Height || mask.Width % 2 != 1)
				throw new MveException("Incorrect mask format.");

			// Half-width of the mask; for Width 3 it is 1, so mask index 0..2 maps to pixel offset
			// -1..1.
			int maskhfs = mask.Width / 2;
			ColorRGBA c;
			float r,g,b,v;
			for (int ix = 0; ix < img.Width; ix++)
			{
				for (int iy = 0; iy < img.Height; iy++)
				{
					r = g = b = 0.0f;

					for (x = 0; x < mask.Width; x++ )
					{
						for (y = 0; y < mask.Height; y++)
						{
							int px = ix + x - maskhfs;
							int py = iy + y - maskhfs;

							// Neighbours outside the image are skipped, which acts like zero
							// padding at the border.
							if (px < 0 || px >= img.Width)
								continue;
							if (py < 0 || py >= img.Height)
								continue;

							c = (ColorRGBA) ista[px, py];
							v = (float) (Scalar) mask[x,y];
							r += c.RedF * v;
							g += c.GreenF * v;
							b += c.BlueF * v;
						}
					}

					resta[ix,iy] = new ColorRGBA(r, g, b);
				}
			}

			SetOutput("Result", res);
		}
	}
}
