// Stand-ins for the host program's core colour types: attribute and patch enumerations, Lab
// coordinates, the CIEDE2000 colour difference and the G7 gray levels.
using System;

namespace ATSIICore
{
    public enum EAttributeType
    {
        attributeTypeDENSITY,
        attributeTypeHUEERROR,
        attributeTypeGRAYNESS,
        attributeTypeLAB,
        attributeTypeDELTAECMC,
        attributeTypeDELTAECIE94,
        attributeTypeDELTAECIE2000,
        attributeTypeBRIGHTNESS,
        attributeTypeDOTGAIN,
        attributeTypeCTV,
        attributeTypeTRAPPING,
        attributeTypePRINTCONTRAST,
        attributeTypeGRAYBALANCE,
        attributeTypeG7CMYL,
        attributeTypeG7KL,
        attributeTypeG7AB
    }

    public static class ATSIIConstants
    {
        public const int NUM_SIG_DIGITS = 2;
    }

    /// <summary>The ΔE weighting of a job; the stored ΔE values already carry it.</summary>
    public interface IDeltaEParameters
    {
    }

    public class ColorBar
    {
        /// <summary>The values stored in ColorTypes.cotType.</summary>
        public enum EPatchType
        {
            cbpSOLIDTINT = 0,
            cbpTINTSTRIP = 1,
            cbpOVERPRINTSTRIP = 2,
            cbpGRAYBALANCE = 3,
            cbpPAPER = 4,
            cbpINKSTRIP = 5,
            cbpAUXILIARY = 6
        }
    }
}

namespace XRite.ColorEnumerations
{
    public class ColorStructs
    {
        public struct CIELABCOORD
        {
            public double L;
            public double a;
            public double b;

            public CIELABCOORD(double L, double a, double b)
            {
                this.L = L;
                this.a = a;
                this.b = b;
            }
        }
    }

    public enum EIllumObs
    {
        eIllumObs_D50_2
    }
}

namespace XRite.Utility.Colors
{
    using XRite.ColorEnumerations;

    public class ColorCalculator
    {
        /// <summary>CIEDE2000 colour difference with the weights kL, kC and kH.</summary>
        public double GetLabToDE2000(ref ColorStructs.CIELABCOORD lab1, ref ColorStructs.CIELABCOORD lab2, double kL, double kC, double kH)
        {
            double pow25To7 = Math.Pow(25, 7);
            double cBar = (Math.Sqrt(lab1.a * lab1.a + lab1.b * lab1.b) + Math.Sqrt(lab2.a * lab2.a + lab2.b * lab2.b)) / 2;
            double g = 0.5 * (1 - Math.Sqrt(Math.Pow(cBar, 7) / (Math.Pow(cBar, 7) + pow25To7)));
            double a1 = (1 + g) * lab1.a, a2 = (1 + g) * lab2.a;
            double c1 = Math.Sqrt(a1 * a1 + lab1.b * lab1.b), c2 = Math.Sqrt(a2 * a2 + lab2.b * lab2.b);
            double h1 = Hue(lab1.b, a1), h2 = Hue(lab2.b, a2);

            double deltaL = lab2.L - lab1.L;
            double deltaC = c2 - c1;
            double deltaHue = 0;
            if (c1 * c2 != 0)
            {
                deltaHue = h2 - h1;
                if (deltaHue > 180) deltaHue -= 360;
                else if (deltaHue < -180) deltaHue += 360;
            }
            double deltaH = 2 * Math.Sqrt(c1 * c2) * Math.Sin(Radians(deltaHue / 2));

            double lBar = (lab1.L + lab2.L) / 2;
            double cBarPrime = (c1 + c2) / 2;
            double hBar = h1 + h2;
            if (c1 * c2 != 0)
            {
                hBar = Math.Abs(h1 - h2) <= 180 ? hBar / 2 : (hBar < 360 ? (hBar + 360) / 2 : (hBar - 360) / 2);
            }
            double t = 1 - 0.17 * Math.Cos(Radians(hBar - 30)) + 0.24 * Math.Cos(Radians(2 * hBar))
                + 0.32 * Math.Cos(Radians(3 * hBar + 6)) - 0.20 * Math.Cos(Radians(4 * hBar - 63));
            double deltaTheta = 30 * Math.Exp(-Math.Pow((hBar - 275) / 25, 2));
            double rC = 2 * Math.Sqrt(Math.Pow(cBarPrime, 7) / (Math.Pow(cBarPrime, 7) + pow25To7));
            double sL = 1 + 0.015 * Math.Pow(lBar - 50, 2) / Math.Sqrt(20 + Math.Pow(lBar - 50, 2));
            double sC = 1 + 0.045 * cBarPrime;
            double sH = 1 + 0.015 * cBarPrime * t;
            double rT = -Math.Sin(Radians(2 * deltaTheta)) * rC;

            double l = deltaL / (kL * sL), c = deltaC / (kC * sC), h = deltaH / (kH * sH);
            return Math.Sqrt(l * l + c * c + h * h + rT * c * h);
        }

        private static double Hue(double b, double a)
        {
            if (a == 0 && b == 0) return 0;
            double hue = Math.Atan2(b, a) * 180 / Math.PI;
            return hue < 0 ? hue + 360 : hue;
        }

        private static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}

namespace ATSIICore.Standards.G7
{
    using ATSIICore;

    public enum EG7GrayBalancePatch { G7PatchNone, G7PatchHR, G7PatchHC, G7PatchSC }

    /// <summary>The G7 gray levels: HR 25/19/19, HC 50/40/40, SC 75/66/66 (and 25, 50, 75 % black).</summary>
    public static class G7Utility
    {
        private static readonly int[,] grayLevels = { { 25, 19, 19 }, { 50, 40, 40 }, { 75, 66, 66 } };
        private static readonly EG7GrayBalancePatch[] patches = { EG7GrayBalancePatch.G7PatchHR, EG7GrayBalancePatch.G7PatchHC, EG7GrayBalancePatch.G7PatchSC };

        public static EG7GrayBalancePatch GetGrayTintPatchType(ColorBar.EPatchType patchType, int c, int m, int y)
        {
            for (int i = 0; patchType == ColorBar.EPatchType.cbpGRAYBALANCE && i < patches.Length; i++)
            {
                if (grayLevels[i, 0] == c && grayLevels[i, 1] == m && grayLevels[i, 2] == y)
                {
                    return patches[i];
                }
            }
            return EG7GrayBalancePatch.G7PatchNone;
        }

        public static EG7GrayBalancePatch GetNeutralTintPatchType(int tint)
        {
            for (int i = 0; i < patches.Length; i++)
            {
                if (grayLevels[i, 0] == tint)
                {
                    return patches[i];
                }
            }
            return EG7GrayBalancePatch.G7PatchNone;
        }
    }
}

namespace ATSIICore.OutputGenerator
{
    using XRite.ColorEnumerations;

    public static class FileWriterUtil
    {
        /// <summary>The illuminant and observer of the enumeration name, e.g. "D50/2°".</summary>
        public static string GetIllumName(EIllumObs illumObs)
        {
            return illumObs.ToString().Substring("eIllumObs_".Length).Replace('_', '/') + "°";
        }
    }
}
