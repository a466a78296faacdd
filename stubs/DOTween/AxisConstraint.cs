// Stand-in for DOTween (DG.Tweening.AxisConstraint): the axes a path mover may not rotate around.
// The game calls nothing else from DOTween.
using System;

namespace DG.Tweening
{
    [Flags]
    public enum AxisConstraint
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4,
        W = 8
    }
}
