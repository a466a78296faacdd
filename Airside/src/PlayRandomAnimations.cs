/*
 * Sets a randomly chosen animator trigger, weighted by the configured weights, each time the
 * animator's StartAnimationEvent behaviour raises OnStartAnimation; the handler is added in Start
 * and removed in OnDestroy.
 */
using UnityEngine;

public class PlayRandomAnimations : MonoBehaviour
{
    [System.Serializable]
    public class TriggerWeightRelation
    {
        public string TriggerName;
        public int Weight;
    }

    public TriggerWeightRelation[] Triggers;

    private StartAnimationEvent _startAnimationEvent;
    private Animator _animator;

    void Start()
    {
        _animator = TORBENIA.UnityExtensions.MonobehaviourHelpers.CheckComponentExists<Animator>(this);
        _startAnimationEvent = TORBENIA.UnityExtensions.AnimatorHelpers.CheckBehaviourExists<StartAnimationEvent>(_animator);

        if (_startAnimationEvent != null)
        {
            _startAnimationEvent.OnStartAnimation += TriggerRandomAnimation;
        }
    }

    void OnDestroy()
    {
        if (_startAnimationEvent != null)
        {
            _startAnimationEvent.OnStartAnimation -= TriggerRandomAnimation;
        }
    }

    public void TriggerRandomAnimation()
    {
        _animator.SetTrigger(GetWeightedRandomAnimation());
    }

    /// <summary>
    /// Picks a number from 0 up to but not including the total weight, then subtracts weights in
    /// order until the number drops below 0. With weights 1 and 3 the total is 4: a roll of 0 picks
    /// the first trigger, and 1, 2 or 3 picks the second. When all weights are 0, the roll is 0 and
    /// the first trigger is returned.
    /// </summary>
    private string GetWeightedRandomAnimation()
    {
        int totalWeight = 0; for (int i = 0; i < Triggers.Length; i++) { totalWeight += Triggers[i].Weight; }

        int randomWeight = UnityEngine.Random.Range(0, totalWeight);
        for (int i = 0; i < Triggers.Length; i++)
        {
            randomWeight -= Triggers[i].Weight;
            if (randomWeight < 0) { return Triggers[i].TriggerName; }
        }

        return Triggers[0].TriggerName;
    }
}
