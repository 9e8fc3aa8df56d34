using System;
using OpenTK;

namespace OptimizationGH
{
    // One growth instruction of a street tree: turn Angle (degrees) and grow Length from the parent's
    // position. Position, Closed and Divider are filled in while StreetPattern replays the tree.
    [Serializable]
    public class InstructionNodeAbsolute
    {
        public InstructionNodeAbsolute(long index, float angle = 0, float length = 0)
        {
            Index = index;
            Angle = angle;
            Length = length;
        }

        public long Index { get; set; }
        public long ParentIndex { get; set; } = -1;
        public InstructionNodeAbsolute Parent { get; set; }
        public Vector2d Position { get; set; }
        public float Angle { get; set; }
        public float Length { get; set; }
        public int MaxConnectivity { get; set; }
        public bool Closed { get; set; }
        public int Divider { get; set; } = -1;

        public object Clone() => MemberwiseClone();
    }
}
