/*
 * Enumerates named effect choices, whose later members take consecutive values from one upward.
 */
using System.Windows;
namespace CameraShow.Effects
{
    public enum EffectOption
    {
        /// <summary>
        /// Zero makes None the value of any unassigned EffectOption field.
        /// </summary>
        None = 0,
        Auto3D,
        BathroomWindow,
        HighContrastBW,
        Invert,
        Lomography,
        Mirror,
        NightVision,
        Posterize,
        Sepia,
        Stamp,
        Velvia
    }
}
