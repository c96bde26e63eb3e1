namespace GALRALIX.Lib.Drawing.Visual
{
    /*
     * Модификаторы трансформации
     */
    public class DSVisualTransform
    {
    /*
     * Отступы
     */
        public DSThickness Padding;

        /*
         * Измерение пространства
         */
        public DSSize Scale;

        /*
         * Параметры модификации шрифта
         */
        public double FontScale= 1;//если шрифт какого-то элемента уже изменился на предыдущих модификаторов

        /*
         * Режим трансформации 
         */
        public int SizeType = DSTransformSizeType.BySelf;

        public DSVisualTransform()
        {
        }

        /// <summary>
        /// Sizes given in millimetres of the output.
        /// </summary>
        public static class DSVTSizeType
        {
            public const int Millimeters = 20;
        }
    }
}
