namespace Obrabex.Applications.DocumentViewer.Internal
{
    /// <summary>
    /// Cursor over the input text; Current is '\0' past the end. One snapshot is kept: Rollback returns to it.
    /// </summary>
    internal class InputReader
    {
        private readonly string _input;
        private int _pos;
        private int _snapshot;

        public InputReader(string input)
        {
            _input = input ?? string.Empty;
        }

        public bool IsEnd
        {
            get { return _pos >= _input.Length; }
        }

        public char Current
        {
            get { return IsEnd ? '\0' : _input[_pos]; }
        }

        public void MoveNext()
        {
            if (!IsEnd)
                _pos++;
        }

        public void Snapshot()
        {
            _snapshot = _pos;
        }

        public void Rollback()
        {
            _pos = _snapshot;
        }
    }
}
