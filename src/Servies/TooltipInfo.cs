/*
 * Tooltip content set once in the constructor: an image path, its height and width in that order,
 * and text.
 */
namespace QTouch.Servies {
    public class TooltipInfo {
        public TooltipInfo(string imagePath, int imageHeight, int imageWidth, string text) {
            ImagePath = imagePath;
            ImageHeight = imageHeight;
            ImageWidth = imageWidth;
            Text = text;
        }

        public string ImagePath { get; private set; }

        public int ImageHeight { get; private set; }

        public int ImageWidth { get; private set; }

        public string Text { get; private set; }
    }
}
