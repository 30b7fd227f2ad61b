// Stand-in for UnityEngine.LayerMask (Unity is not available here).
namespace UnityEngine
{
    public struct LayerMask
    {
        private int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };
    }
}
