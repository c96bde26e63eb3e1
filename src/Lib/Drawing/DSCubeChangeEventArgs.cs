using System;

namespace GALRALIX.Lib.Drawing {
    /// <summary>
    /// Аргументы изменения состояния прямоугольника
    /// </summary>
    public class DSCubeChangeEventArgs : EventArgs {
        /// <summary>
        /// Название измененного параметра
        /// </summary>
        public string ParamName;
        /// <summary>
        /// Название второго измененного параметра
        /// </summary>
        public string ParamName2;
        /// <summary>
        /// Старое значение измененного параметра
        /// </summary>
        public double? OldValue;
        /// <summary>
        /// Старое значение второго измененного параметра
        /// </summary>
        public double? OldValue2;

        /// <summary>
        /// Both arguments default to null, so Create() yields args with no parameter name and no
        /// old value.
        /// </summary>
        public static DSCubeChangeEventArgs Create(string param_name = null, double? old_value = null) {
            return new DSCubeChangeEventArgs() {
                ParamName = param_name,
                OldValue = old_value
            };
        }
        /// <summary>
        /// Carries two changed parameters in one event. The DSCube1 setters use only the
        /// single-parameter form.
        /// </summary>
        public static DSCubeChangeEventArgs Create(string param_name, double? old_value, string param_name2, double? old_value2) {
            return new DSCubeChangeEventArgs() {
                ParamName = param_name,
                ParamName2 = param_name2,
                OldValue = old_value,
                OldValue2 = old_value2
            };
        }
    }
}
