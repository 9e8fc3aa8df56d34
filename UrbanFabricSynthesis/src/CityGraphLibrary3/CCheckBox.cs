/*
 * Check box state: a layout rectangle, a title, an integer flag and a checked state that swith
 * toggles.
 */
using System.Drawing;

namespace CityGraphLibrary3
{
    public class CCheckBox
    {
        public RectangleF rect;
        public bool isChecked = false;
        public int flag = -1;
        public string title = "";

        public CCheckBox(int flag, string title)
        {
            this.flag = flag;
            this.title = title;
        }

        public void swith()
        {
            isChecked = !isChecked;
        }

        public string getState()
        {
            // A checked box gives "1" and an unchecked one gives "0".
            return System.Convert.ToInt32(isChecked).ToString();
        }
    }
}
