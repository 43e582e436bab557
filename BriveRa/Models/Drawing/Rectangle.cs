/*
 * Holds a rectangle as a double-valued origin X, Y with a Width and Height; being a struct, it is
 * copied on assignment.
 */
namespace BriveRa.Models.Drawing
{
    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
