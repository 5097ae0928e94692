/*
 * Plain holder for callbacks that carry the chosen pen colour, pen thickness and eraser size.
 */
using Braratec.Core.Interfaces;

using System;

using Windows.UI;

namespace Braratec.Services
{
    public class WriteBoardService : IWriteBoardService
    {
        public Action<Color> WriteColorChanged { get; set; }
        public Action<double> WriteThicknessChanged { get; set; }
        public Action<double> EraserSizeChanged { get; set; }
    }
}
