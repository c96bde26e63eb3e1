/*
 * Holds one pie slice: PercentageValue is its share of 360 degrees, Title and LabelValue form the
 * legend text, and PieTitle is drawn on the slice.
 */
namespace GALRALIX.Lib.Ctrl.PieChart
{
    public class DSPieChartItem
    {
        public DSPieChartItem()
        {
        }

        public double PercentageValue = 0f;
        public string Title = "";
        public string PieTitle = "";
        public string LabelValue = "";
        public GALRALIX.Lib.Drawing.DSColor Color;
    }

    public class DSArrayListPieChartItem : GALRALIX.Lib.Utils.DSArrayList<DSPieChartItem>
    {
        public DSArrayListPieChartItem()
        {

        }
    }
}
