namespace CalmeRel
{
    /// <summary>
    /// An int kept masked in memory, so a memory scanner does not find the plain value.
    /// </summary>
    public class SecretInt
    {
        private static System.Random s_random = new System.Random();

        private int _mask;
        private int _maskedValue;

        public SecretInt() : this(0)
        {
        }

        public SecretInt(int value)
        {
            Value = value;
        }

        public int Value
        {
            get { return _maskedValue ^ _mask; }
            set
            {
                // A new mask on every change.
                _mask = s_random.Next(int.MinValue, int.MaxValue);
                _maskedValue = value ^ _mask;
            }
        }

        public static implicit operator int(SecretInt secret)
        {
            return secret.Value;
        }

        public static SecretInt operator ++(SecretInt secret)
        {
            return new SecretInt(secret.Value + 1);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
