/*
 * CarouselView subclass that adds nothing beyond an empty public constructor.
 */
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTCarouselView : CarouselView
	{
        public DTCarouselView()
        {
        }
    }
}
