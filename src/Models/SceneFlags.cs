/*
 * Bit flags on a scene: None is zero, Purchased is 1.
 */
using System;

namespace TELTALIA.Models
{
    [Flags]
    public enum SceneFlags
    {
        None = 0,
        Purchased = 1
    }
}
