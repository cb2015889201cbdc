/*
 * Declares the choices for attaching: color handling, which layers to include, the unit to read
 * values in (detected, a fixed unit, or a custom factor), and placement, which is either automatic
 * by matching reference points or manual.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using ProjectPlugin.Utils;

namespace ProjectPlugin.IntegratedCmdHandlers
{
    public enum AttachColors
    {
        Invert,
        Preserve,
        BlackAndWhite
    }

    public enum AttachLayers
    {
        All,
        Visible,
        Specify
    }

    public enum AttachUnits
    {
        Auto_Detect,
        feet,
        inch,
        meter,
        decimeter,
        centimeter,
        millimeter,
        Custom_factor
    }

    public enum AttachPosition
    {
        Auto_CenterToCenter,
        Auto_OriginToOrigin,
        Auto_SharedCoord,
        Auto_ProjectBaseToProjectBase,
        Manual_Origin,
        Manual_BasePoint,
        Manual_Center
    }
}
