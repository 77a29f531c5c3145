// Stands in for the Unity engine: TextEditor (selection and copy of a text to the clipboard).
namespace UnityEngine
{
    public class TextEditor
    {
        public string text = "";
        private int _selectStart;
        private int _selectEnd;

        public void SelectAll()
        {
            _selectStart = 0;
            _selectEnd = text.Length;
        }

        public void Copy()
        {
            if (_selectEnd > _selectStart)
                GUIUtility.systemCopyBuffer = text.Substring(_selectStart, _selectEnd - _selectStart);
        }
    }
}
