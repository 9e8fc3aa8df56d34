/*
 * Holds a titled toggle with an integer flag and a rectangle; swith flips its checked state on
 * each call.
 */
using System;
using System.Drawing;

namespace CityGraphLibrary2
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
            // True converts to 1 and false to 0, so the result is "1" or "0".
            int i = Convert.ToInt32(isChecked);
            return i.ToString();
        }

    }
}
