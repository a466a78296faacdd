/*
 * Base NPC behaviour: it turns NavMeshAgent movement into a smoothed animator speed, uses the
 * animator's root motion to drive the agent while moving, rate-limits poke dialogue, and resets
 * shared job flags.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

public class NPCController : MetaInteractionObject
{
    /// <summary>
    /// Seconds that must pass between pokes that play a clip.
    /// </summary>
    protected const int TIME_BETWEEN_POKING_NPC = 10;
    /// <summary>
    /// Seconds between the job-queue checks that subclasses run.
    /// </summary>
    protected const float TIME_TO_ITERATE_JOB_QUEUE = 5f;

    public DateTime LastDateTimeNPCPoked { get; set; }

    public int SWSCurrentPoint;

    public float LerpAcceleration = 0.1f;
    protected bool InJob;
    protected bool IsJobInteractionDone;
    protected Animator AnimatorInstance;
    protected string NPCPokedPlaylistName;

    private float _currMoveSpeed;
    private float _targetMoveSpeed;

    protected override void Awake()
    {
        base.Awake();
        AnimatorInstance = GetComponent<Animator>();
    }

    /// <summary>
    /// Target speed is 2 while the agent has a path and is moving, and 0 otherwise. The current
    /// speed moves a LerpAcceleration fraction toward it each frame; for example, 0 becomes 0.2 and
    /// then 0.38 at 0.1. When slowing down, any value at or below 0.1 snaps to 0.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        _targetMoveSpeed = NavMeshAgentInstance.hasPath && NavMeshAgentInstance.velocity.magnitude > 0
                ? 2f
                : 0f;

        _currMoveSpeed = Mathf.Lerp(_currMoveSpeed, _targetMoveSpeed, LerpAcceleration);
        // NavMesh is never accurate to allow the character model to stand absolutely still. Deadzone needed
        if (_currMoveSpeed <= 0.1f)
        {
            _currMoveSpeed = 0;
        }

        UpdateAnimator(_currMoveSpeed);
    }

    private void UpdateAnimator(float speed)
    {
        AnimatorInstance.SetFloat(AnimationHelper.SpeedFloatHashId, speed);
    }

    /// <summary>
    /// While moving, the animator's per-frame root displacement divided by deltaTime becomes the
    /// agent's velocity. Rotation turns toward the desired velocity by up to angularSpeed degrees
    /// per second.
    /// </summary>
    private void OnAnimatorMove()
    {
        if (_targetMoveSpeed > 0)
        {
            NavMeshAgentInstance.velocity = AnimatorInstance.deltaPosition / Time.deltaTime;
            if (NavMeshAgentInstance.desiredVelocity != Vector3.zero)
            {
                Quaternion rotation = Quaternion.LookRotation(NavMeshAgentInstance.desiredVelocity);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, NavMeshAgentInstance.angularSpeed * Time.deltaTime);
            }
        }
    }

    public virtual void EndJob()
    {
        InJob = false;
    }

    /// <summary>
    /// LastDateTimeNPCPoked starts at DateTime.MinValue, so the first poke always plays. Later
    /// pokes within 10 seconds of the last clip are ignored.
    /// </summary>
    public void PokeNPC()
    {
        double diff = (DateTime.Now - LastDateTimeNPCPoked).TotalSeconds;
        if (diff < TIME_BETWEEN_POKING_NPC)
        {
            return;
        }
        LastDateTimeNPCPoked = DateTime.Now;
        MasterAudio.TriggerRandomPlaylistClip(NPCPokedPlaylistName);
    }

    public void ResetNPCData()
    {
        ResetData();
    }

    public void StopMoving()
    {
        _targetMoveSpeed = 0;
        _currMoveSpeed = 0;
    }

    /// <summary>
    /// Clears the waypoint index and job-done flag, then stops both the agent and the animation
    /// speed.
    /// </summary>
    protected override void ResetData()
    {
        base.ResetData();
        SWSCurrentPoint = 0;
        IsJobInteractionDone = false;
        NavMeshAgentInstance.Stop();
        StopMoving();
    }
}
