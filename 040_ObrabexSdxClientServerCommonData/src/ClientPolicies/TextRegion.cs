namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    internal struct TextRegion
    {
        public readonly string Text;
        public readonly int Offset;
        public readonly int Length;

        public TextRegion(string text)
        {
            Text = text;
            Offset = 0;
            Length = text.Length;
        }

        /// <summary>
        /// Length is capped at the remaining text after start, so ToString returns the tail
        /// when start plus length exceeds the text.
        /// </summary>
        public TextRegion(string text, int start, int length)
        {
            Text = text;
            Offset = start;
            // For example, text length 5 with length 8 gives Length 5.
            Length = System.Math.Min(text.Length - start, length);
        }

        public override string ToString()
        {
            return Text.Substring(Offset, Length);
        }
    }
}
