namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// A value with its position in a list, as DSArrayList.WithIndex gives it.
    /// </summary>
    public class DSValueWithIndex
    {
        public object Value { get; set; }
        public int Index { get; set; }

        public DSValueWithIndex(object value, int index)
        {
            Value = value;
            Index = index;
        }
    }

    public class DSValueWithIndex<T> : DSValueWithIndex
    {
        public DSValueWithIndex(T value, int index) : base(value, index)
        {
        }

        public new T Value
        {
            get { return (T)base.Value; }
            set { base.Value = value; }
        }
    }

    /// <summary>
    /// A value with the key it is listed under, as DSListWithKey holds it.
    /// </summary>
    public class DSValueWithKey
    {
        public object Value { get; set; }
        public object Key { get; set; }

        public DSValueWithKey(object value, object key)
        {
            Value = value;
            Key = key;
        }
    }

    public class DSValueWithKey<T> : DSValueWithKey
    {
        public DSValueWithKey(T value, object key) : base(value, key)
        {
        }

        public new T Value
        {
            get { return (T)base.Value; }
            set { base.Value = value; }
        }
    }
}
