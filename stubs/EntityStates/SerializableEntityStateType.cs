// Stand-in for the game's EntityStates.SerializableEntityStateType (the game is not available here).
using System;

namespace EntityStates
{
    /// <summary>
    /// A reference to a state type, as skills and machines store it.
    /// </summary>
    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        public Type stateType { get; set; }
    }
}
