/*
 * Reads length-prefixed lists of doubles and of 3D line segments from a binary stream into Rhino
 * geometry; Main takes no action.
 */
using System.IO;
using System.Collections.Generic;
using Rhino.Geometry;

namespace CityGraphLibrary2{
    class Program
    {
        static void Main(string[] args){
        }

        /// <summary>
        /// Reads a string label and discards it, then an Int32 count, then that many doubles; a
        /// count of zero or below gives an empty list.
        /// </summary>
        private static List<double> readDoubleList(BinaryReader br){
            string desc = br.ReadString();
            int doubleListLength = br.ReadInt32();
            List<double> l = new List<double>();
            for(int i = 0; i < doubleListLength; i++){
                double temp = br.ReadDouble();
                l.Add(temp);
            }
            return l;
        }

        /// <summary>
        /// Same layout as the double list, but each entry is six doubles, start x, y, z then end x,
        /// y, z, built into one Line.
        /// </summary>
        private static List<Line> readLineLine(BinaryReader br){
            string desc = br.ReadString();
            int lineListLength = br.ReadInt32();
            List<Line> l = new List<Line>();
            for(int i = 0; i < lineListLength; i++){
                var x1 = br.ReadDouble();
                var y1 = br.ReadDouble();
                var z1 = br.ReadDouble();
                var x2 = br.ReadDouble();
                var y2 = br.ReadDouble();
                var z2 = br.ReadDouble();
                l.Add(new Line(x1, y1, z1, x2, y2, z2));
            }
            return l;
        }
    }
}
