/*
 * Checks each image effect and Utils helper on tiny hand-built pixel arrays whose expected outputs
 * are worked out pixel by pixel. The two Apply helpers size an int output buffer to the source
 * length and pass it by ref, so both grey-byte and ARGB-int effects are checked against ARGB
 * results. Effects are reached through their shared Instance singletons. The Mirror,
 * BathroomWindow and Auto3DGlasses tests set the singleton's Rotate flag before each call, so they
 * depend on the assembly-level setting that turns off parallel test runs.
 */
using System;
using CameraShow;
using CameraShow.Effects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraShow.Tests
{
    public class EffectTests
    {
        /// <summary>
        /// Opaque black; White below is -1, which is 0xFFFFFFFF, opaque white.
        /// </summary>
        private const int Black = unchecked((int)0xFF000000);
        private const int White = -1;

        /// <summary>
        /// Packs an opaque ARGB pixel, so Argb(255, 0, 0) gives 0xFFFF0000.
        /// </summary>
        private static int Argb(int r, int g, int b) { return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b; }

        private static int[] Apply(AbstractEffect<int> effect, int[] src, int width, int height)
        {
            var dst = new int[src.Length];
            effect.Apply(ref dst, src, width, height);
            return dst;
        }

        /// <summary>
        /// Grey-byte effects still write ARGB ints, so the output is an int array with one entry
        /// per input byte.
        /// </summary>
        private static int[] Apply(AbstractEffect<byte> effect, byte[] src, int width, int height)
        {
            var dst = new int[src.Length];
            effect.Apply(ref dst, src, width, height);
            return dst;
        }

        [Fact]
        public void InvertFlipsColourAndKeepsAlpha()
        {
            // Each colour byte becomes 255 minus itself (0x10 becomes 0xEF) while alpha is copied,
            // so the transparent 0 becomes 0x00FFFFFF.
            Assert.Equal(new[] { unchecked((int)0xFFEFDFCF), 0x00FFFFFF }, Apply(Invert.Instance, new[] { unchecked((int)0xFF102030), 0 }, 2, 1));
        }

        [Fact]
        public void StampThresholdsAt128()
        {
            // 127 is the last value turned black and 128 the first turned white.
            Assert.Equal(new[] { Black, Black, White, White }, Apply(Stamp.Instance, new byte[] { 0, 127, 128, 255 }, 4, 1));
        }

        [Fact]
        public void PosterizeMakesThreeBands()
        {
            int gray = unchecked((int)0xFF808080);
            // Band edges: 84 is black, 85 through 170 map to 0x80 grey and 171 is white.
            Assert.Equal(new[] { Black, gray, gray, White }, Apply(Posterize.Instance, new byte[] { 84, 85, 170, 171 }, 4, 1));
        }

        [Fact]
        public void NightVisionIsInvertedGreen()
        {
            // White yields green 26 and black yields full green 255, with red and blue cleared.
            Assert.Equal(new[] { Argb(0, 26, 0), Argb(0, 255, 0) }, Apply(NightVision.Instance, new[] { White, Black }, 2, 1));
        }

        [Fact]
        public void VelviaKeepsGreysAndBoostsColourFromTheOriginalPixel()
        {
            // Grey and pure red pass through unchanged, while (100,150,50) has its green pushed to
            // 187 and its blue cut to 12.
            Assert.Equal(new[] { Argb(100, 100, 100), Argb(100, 187, 12), Argb(255, 0, 0) },
                Apply(Velvia.Instance, new[] { Argb(100, 100, 100), Argb(100, 150, 50), Argb(255, 0, 0) }, 3, 1));
        }

        [Fact]
        public void HighContrastBWStretchesTheRedGreenAverage()
        {
            // Results follow the red and green mean: 200 becomes 254, 50 becomes black even though
            // blue is 255, and 127 stays 127.
            Assert.Equal(new[] { Argb(254, 254, 254), Black, Argb(127, 127, 127) },
                Apply(HighContrastBW.Instance, new[] { Argb(200, 200, 0), Argb(50, 50, 255), Argb(254, 0, 9) }, 3, 1));
        }

        [Fact]
        public void LomographyStretchesRedAndGreenOnly()
        {
            // Input 0x00C8324D is red 200, green 50 and blue 77 with alpha 0; red rises to 236,
            // green falls to 11, blue stays 77 and alpha becomes opaque.
            Assert.Equal(new[] { Argb(236, 11, 77) }, Apply(Lomography.Instance, new[] { 0x00C8324D }, 1, 1));
        }

        [Fact]
        public void SepiaTintsGreyWarmer()
        {
            var dst = Apply(Sepia.Instance, new byte[] { 0, 128, 255 }, 3, 1);
            Assert.Equal(Black, dst[0]);
            // Mid grey 128 comes out as (157,140,118), with red above green above blue.
            Assert.Equal(Argb(157, 140, 118), dst[1]);
            Assert.Equal(White, dst[2]);
        }

        [Fact]
        public void MirrorReflectsHorizontallyOrVerticallyWhenRotated()
        {
            var src = new[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            Mirror.Instance.Rotate = false;
            // Unrotated, each row's left half is copied mirrored onto its right half, so 1,2,3,4
            // becomes 1,2,2,1.
            Assert.Equal(new[] { 1, 2, 2, 1, 5, 6, 6, 5 }, Apply(Mirror.Instance, src, 4, 2));
            Mirror.Instance.Rotate = true;
            // Rotated, the top rows are mirrored onto the bottom, so rows (1,2),(3,4),(5,6),(7,8)
            // become (1,2),(3,4),(3,4),(1,2).
            Assert.Equal(new[] { 1, 2, 3, 4, 3, 4, 1, 2 }, Apply(Mirror.Instance, src, 2, 4));
        }

        [Fact]
        public void BathroomWindowShiftsBandsAlongXOrYWhenRotated()
        {
            var src = new int[20 * 20];
            // Each pixel holds its own index, so an output value names the source pixel it was
            // taken from.
            for (int i = 0; i < src.Length; i++) src[i] = i;
            BathroomWindow.Instance.Rotate = false;
            var dst = Apply(BathroomWindow.Instance, src, 20, 20);
            // Row 1 is indices 20 to 24: x 2 repeats x 1 and x 4 repeats x 3.
            Assert.Equal(new[] { 20, 21, 21, 23, 23 }, dst[20..25]);
            BathroomWindow.Instance.Rotate = true;
            dst = Apply(BathroomWindow.Instance, src, 20, 20);
            // Column 1 read down y 0 to 4: y 2 repeats y 1 and y 4 repeats y 3, the same shift
            // moved onto the other axis.
            Assert.Equal(new[] { 1, 21, 21, 61, 61 }, new[] { dst[1], dst[21], dst[41], dst[61], dst[81] });
        }

        [Fact]
        public void Auto3DGlassesTakesRedFromAScaledCopyAlongXOrYWhenRotated()
        {
            var src = new byte[30 * 30];
            for (int y = 0; y < 30; y++)
                for (int x = 0; x < 30; x++) src[y * 30 + x] = (byte)(x * 8 + y);
            Auto3DGlasses.Instance.Rotate = false;
            var dst = Apply(Auto3DGlasses.Instance, src, 30, 30);
            // At (0,0) green and blue keep the pixel's 0 while red is 8, the value one column over
            // at x 1; at x 29 red is 224, the value at x 28.
            Assert.Equal(Argb(8, 0, 0), dst[0]);
            Assert.Equal(Argb(224, 232, 232), dst[29]);
            Auto3DGlasses.Instance.Rotate = true;
            dst = Apply(Auto3DGlasses.Instance, src, 30, 30);
            // Rotated, red at (0,0) is 1, the value one row down; at (0,29) red is 28 from row 28
            // while green and blue keep 29.
            Assert.Equal(Argb(1, 0, 0), dst[0]);
            Assert.Equal(Argb(28, 29, 29), dst[29 * 30]);
        }

        [Fact]
        public void TransferTakesEveryNthSourcePixel()
        {
            var dst = new int[2 * 2];
            // Shrinking 4x4 to 2x2 keeps every second column of every second row.
            Utils.Transfer(ref dst, 2, 2, new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, 4, 4, false);
            Assert.Equal(new[] { 1, 3, 9, 11 }, dst);
        }

        [Fact]
        public void GetYChannelKeepsGreyAndWeighsColourAsLuminance()
        {
            // A grey pixel keeps its level, while pure red, green and blue give 76, 151 and 28.
            Assert.Equal(new byte[] { 0x50, 76, 151, 28 },
                Utils.GetYChannel(new[] { unchecked((int)0xFF505050), Argb(255, 0, 0), Argb(0, 255, 0), Argb(0, 0, 255) }));
        }

        [Fact]
        public void FormatExceptionMessagePrefixesTheVersion()
        {
            Assert.Equal("[v1.0.0.0] boom", Utils.FormatExceptionMessage(new InvalidOperationException("boom")));
        }
    }
}
