/*
 * Previews a crop in place by painting gray bands over the four margins the crop would remove. One
 * Graphics object is created and disposed for each call.
 */
namespace VirtualPhotoOrganizer.Photo {
    using System.Drawing;
    using System.Drawing.Imaging;
    
    public class CropAssistant {
        private SolidBrush greenness;

        public CropAssistant() {
            greenness = new SolidBrush(Color.Gray);
        }

        /// <summary>
        /// Each margin is a pixel width measured inward from its own edge. A zero margin paints an
        /// empty band, so that edge stays visible.
        /// </summary>
        public void GetCropPreview(Bitmap b, int top, int bottom, int left, int right) {
            Graphics g = Graphics.FromImage(b);
            CropTop(b,g,top);
            CropBottom(b,g,bottom);
            CropLeft(b,g,left);
            CropRight(b,g,right);
            g.Dispose();

        }

        private void CropTop(Bitmap a,Graphics b, int i)
        {
            b.FillRectangle(greenness,0,0,a.Width,i);
        }

        private void CropBottom(Bitmap a,Graphics b, int i){
            // The band starts at Height minus i. For example, with Height 480 and i 50 it covers
            // rows 430 to 479.
            b.FillRectangle(greenness,0,a.Height-i,a.Width,i);
        }

        private void CropLeft(Bitmap a,Graphics b,int i){
            b.FillRectangle(greenness,0,0,i,a.Height);
        }

        private void CropRight(Bitmap a,Graphics b,int i){
            b.FillRectangle(greenness,a.Width-i,0,i,a.Height);
        }
    }
}
