/*
 * Builds 5x5 color matrices for photo adjustments in the row-vector layout used by System.Drawing
 * color matrices. In that layout the first four rows and columns scale and mix red, green, blue
 * and alpha, and the last row holds offsets added to each channel. Each getter builds a fresh
 * matrix except GetInvertMatrix, and CombineMatrices multiplies two matrices so several
 * adjustments collapse into one that applies the first and then the second.
 */
namespace VirtualPhotoOrganizer.Photo
{
    using System;

    static class PhotoPropChanger
    {
        /// <summary>
        /// Gray factor for red
        /// </summary>
        private const float GRAYRED = 0.3086f;

        /// <summary>
        /// Gray factor for green
        /// </summary>
        private const float GRAYGREEN = 0.6094f;

        /// <summary>
        /// Gray factor for blue
        /// </summary>
        private const float GRAYBLUE = 0.0820f;

        /// <summary>
        /// Sepia factor for red
        /// </summary>
        private const float SEPIARED = 0.2f;

        /// <summary>
        /// Sepia factor for green
        /// </summary>
        private const float SEPIAGREEN = 0.14f;

        /// <summary>
        /// Sepia factor for blue
        /// </summary>
        private const float SEPIABLUE = 0.08f;

        /// <summary>
        /// Maps each color channel c to 1 - c and leaves alpha unchanged; every GetInvertMatrix
        /// call hands out this same array instance.
        /// </summary>
        private static readonly float[][] invertMatrix = {
                new float[] { -1, 0, 0, 0, 0},
                new float[] { 0, -1, 0, 0, 0},
                new float[] { 0, 0, -1, 0, 0},
                new float[] { 0, 0, 0, 1, 0},
                new float[] { 1, 1, 1, 0, 1}};

				public static float[][] GetBrightnessMatrix(int percent)
				{
						//  1 0 0 0 0
						//  0 1 0 0 0
						//  0 0 1 0 0 
						//  0 0 0 1 0
						//  n n n 0 1

						float factor = 0.006f * percent;

						return new float[][] { 
            new float[] {1,0,0,0,0},
            new float[] {0,1,0,0,0},
            new float[] {0,0,1,0,0},
            new float[] {0,0,0,1,0},
            new float[] {factor, factor, factor, 0, 1}};
				}

				public static float[][] GetContrastMatrix(int percent)
				{
						//  n 0 0 0 0
						//  0 n 0 0 0
						//  0 0 n 0 0 
						//  0 0 0 1 0
						// n' n' n' 0 1

						float factor;
						// Positive values grow quadratically and negative ones linearly: 50 gives
						// 0.975 squared, about 0.951, -50 gives -0.45, and 0 gives an identity
						// matrix.
						if (percent > 0)
						{
								// Since usually the contrast settings aren't shown to the end-user
								// and most values oscillate between -50 and 50, is better to enlarge
								// this values to get a higher range of usable values (-100, 100)
								// screwing the middle range a little bit.
								factor = 0.0195f * percent;
								factor = factor * factor;
						}
            else
            {
						factor = 0.009f * percent;
            }

						// Scaling by scale and subtracting half of factor keeps mid-gray fixed:
						// for factor -0.45, scale is 0.55 and offset -0.225, so 0.5 maps to 0.275
						// + 0.225 = 0.5.
						float scale = 1.0f + factor;
						float offset = factor / 2;

						return new float[][] { 
							new float[] {scale, 0, 0, 0, 0},
							new float[] {0, scale, 0, 0, 0},
							new float[] {0, 0, scale, 0, 0},
							new float[] {0,0,0,1,0},
							new float[] {-offset, -offset, -offset, 0, 1}};
				}

				public static float[][] GetSaturationMatrix(int percent)
				{
						float factor;
						// Percent 100 gives factor 2.5 and -100 gives 0.25; 0 takes the else
						// branch with factor 1, which yields an identity matrix.
						if (percent > 0)
						{
								factor = 1.0f + 0.015f * percent;
						}
						else
						{
								factor = 1.0f - 0.0075f * -percent;
						}

						// Blends each channel between gray luminance (factor 0) and the unchanged
						// color (factor 1); factors above 1 push colors away from gray.
						float rx = (1 - factor) * GRAYRED;
						float gx = (1 - factor) * GRAYGREEN;
						float bx = (1 - factor) * GRAYBLUE;

						return new float[][] { 
						new float[] {rx + factor, rx, rx, 0, 0},
						new float[] {gx, gx + factor, gx, 0, 0},
						new float[] {bx, bx, bx + factor, 0, 0},
						new float[] {0,0,0,1,0},
						new float[] {0,0,0,0,1}};
				}

				/// <summary>
				/// Every output channel gets 0.3086 R + 0.6094 G + 0.0820 B, and these weights sum
				/// to 1, so white stays white.
				/// </summary>
				public static float[][] GetGrayscaleMatrix()
				{
						return new float[][] { 
					new float[] {GRAYRED, GRAYRED, GRAYRED, 0, 0},
					new float[] {GRAYGREEN, GRAYGREEN, GRAYGREEN, 0, 0},
					new float[] {GRAYBLUE, GRAYBLUE, GRAYBLUE, 0, 0},
					new float[] {0, 0, 0, 1, 0},
					new float[] {0, 0, 0, 0, 1}};
				}

				public static float[][] GetSepiaMatrix()
				{
						// Darken the image
						float[][] firstMatrix = GetBrightnessMatrix(-25);

						// Convert to greyscale and tint it brownish
						float[][] secondMatrix = new float[][] { 
						new float[] {GRAYRED, GRAYRED, GRAYRED, 0, 0},
						new float[] {GRAYGREEN, GRAYGREEN, GRAYGREEN, 0, 0},
						new float[] {GRAYBLUE, GRAYBLUE, GRAYBLUE, 0, 0},
						new float[] {0, 0, 0, 1, 0},
						new float[] {SEPIARED, SEPIAGREEN, SEPIABLUE, 0, 1}};

						// Darkening comes first, so the combined offsets are -0.15 carried through
						// the gray weights plus the tint: 0.05, -0.01 and -0.07 for red, green and
						// blue.
						return CombineMatrices(firstMatrix, secondMatrix);
				}

        public static float[][] GetInvertMatrix()
        {
            return invertMatrix;
        }

		/// <summary>
		/// Returns the product m1 × m2, which in the row-vector layout applies m1 first and then
		/// m2; a null m1 returns m2 itself, so callers can start an accumulation from null.
		/// </summary>
		public static float[][] CombineMatrices(float[][] m1, float[][] m2)
		{
			if (m1 == null)
			{
				return m2;
			}

							float[][] newMatrix = new float[][] { 
															 new float[] {0, 0, 0, 0, 0}, 
															 new float[] {0, 0, 0, 0, 0}, 
															 new float[] {0, 0, 0, 0, 0}, 
															 new float[] {0, 0, 0, 0, 0}, 
															 new float[] {0, 0, 0, 0, 0}
							};

						int i, j;

						for (i = 0; i < 5; i++)
						{
								for (j = 0; j < 5; j++)
								{
										newMatrix[i][j] = m1[i][0] * m2[0][j]
												+ m1[i][1] * m2[1][j]
												+ m1[i][2] * m2[2][j]
												+ m1[i][3] * m2[3][j]
												+ m1[i][4] * m2[4][j];
								}
						}
						return newMatrix;
				}

				/// <summary>
				/// Maps percent to a gamma value: 40 gives 0.66 and -40 gives 2.
				/// </summary>
				private static float GetGamma(int percent)
				{
						if (percent > 0)
						{
								return 1f - 0.0085f * percent;
						}
						else
						{
								return 1f + 0.025f * (-percent);
						}
				}

				public static float[][] GetGammaMatrix(int percent)
				{
						// Scales red, green and blue by the reciprocal, so 40 gives about 1.52 and
						// -40 gives 0.5; 0 leaves the channels unscaled.
						float multiple = 1.0f / GetGamma(percent);

						//  n 0 0 0 0
						//  0 n 0 0 0
						//  0 0 n 0 0 
						//  0 0 0 1 0
						//  a a a 0 1

						return new float[][] { 
							new float[] {multiple, 0, 0, 0, 0},
							new float[] {0, multiple, 0, 0, 0},
							new float[] {0, 0, multiple, 0, 0},
							new float[] {0, 0, 0, 1, 0},
							new float[] {0.00000001f, 0.00000001f, 0.00000001f, 0, 1}};
				}
    }
}
