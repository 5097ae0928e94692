/*
 * Holds settable callbacks that tell listeners when the write color, stroke thickness or eraser
 * size changes.
 */
using System;
using Windows.UI;

namespace Braratec.Core.Interfaces;

public interface IWriteBoardService
{
    Action<Color> WriteColorChanged { get; set; }
    Action<double> WriteThicknessChanged { get; set; }
    Action<double> EraserSizeChanged { get; set; }
}
