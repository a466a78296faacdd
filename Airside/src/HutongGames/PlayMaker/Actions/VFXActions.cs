/*
 * Actions that start or stop a particle system after a delay. Each resolves two targets: the
 * particle system, and a MonoBehaviour used only as a coroutine host. If either is missing, the
 * action ends at once; otherwise the timing runs in coroutines that call Finish when done. The
 * start action can also schedule its own stop.
 */
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public class StartVFXAction : FsmStateAction
    {
        [CheckForComponent(typeof(ParticleSystem))]
        [RequiredField]
        public FsmOwnerDefault FsmParticleSystemObject;

        [RequiredField]
        [CheckForComponent(typeof(MonoBehaviour))]
        public FsmOwnerDefault FsmMonoBehaviour;

        public float DelayToStart;

        private MonoBehaviour _monoBehaviour;
        private ParticleSystem _particleSystem;

        [Tooltip("If value is greater than 0, VFX will play for this duration, then call Finish.  Otherwise VFX must be stopped manually.")]
        public float VfxTotalPlayTime = -1f;

        public override void OnEnter()
        {
            var monoBehaviourGO = Fsm.GetOwnerDefaultTarget(FsmMonoBehaviour);
            // GetComponent<MonoBehaviour> returns whichever MonoBehaviour it finds first on the
            // object, and that component only needs to run coroutines.
            _monoBehaviour = monoBehaviourGO.GetComponent<MonoBehaviour>();

            var particleSystemGO = Fsm.GetOwnerDefaultTarget(FsmParticleSystemObject);
            _particleSystem = particleSystemGO.GetComponent<ParticleSystem>();

            // Each failure logs and then calls Finish, so the state does not wait on an action
            // that will never end.
            if (_particleSystem == null)
            {
                TORBENIADebug.LogError("StartVfxAction Particle system is null.");
                Finish();
                return;
            }

            if (_monoBehaviour == null)
            {
                TORBENIADebug.LogError("StartVfxAction Monobehaviour is null.");
                Finish();
                return;
            }

            // The coroutine belongs to the host component, so it follows the host's lifetime
            // rather than the state's.
            _monoBehaviour.StartCoroutine(WaitThenStartVfx());
        }

        private IEnumerator WaitThenStartVfx()
        {
            yield return new WaitForSeconds(DelayToStart);

            _particleSystem.Play();

            // With a play time of 3 and a delay of 1, the system plays from 1s to 4s and Finish
            // comes at 4s. With the default -1, Finish comes right after Play and the particles
            // keep going.
            if (VfxTotalPlayTime > 0f)
            {
                _monoBehaviour.StartCoroutine(WaitThenStopVfx());
            }
            else
            {
                Finish();
            }
        }

        private IEnumerator WaitThenStopVfx()
        {
            yield return new WaitForSeconds(VfxTotalPlayTime);

            _particleSystem.Stop();
            Finish();
        }
    }

    public class StopVFXAction : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(ParticleSystem))]
        public FsmOwnerDefault FsmParticleSystemObject;

        [CheckForComponent(typeof(MonoBehaviour))]
        [RequiredField]
        public FsmOwnerDefault FsmMonoBehaviour;

        public float DelayToStop;

        private MonoBehaviour _monoBehaviour;
        private ParticleSystem _particleSystem;

        public override void OnEnter()
        {
            var monoBehaviourGO = Fsm.GetOwnerDefaultTarget(FsmMonoBehaviour);
            _monoBehaviour = monoBehaviourGO.GetComponent<MonoBehaviour>();

            var particleSystemGO = Fsm.GetOwnerDefaultTarget(FsmParticleSystemObject);
            _particleSystem = particleSystemGO.GetComponent<ParticleSystem>();

            if (_particleSystem == null)
            {
                TORBENIADebug.LogError("StopVFXAction Particle system is null.");
                Finish();
                return;
            }

            if (_monoBehaviour == null)
            {
                TORBENIADebug.LogError("StopVFXAction Monobehaviour is null.");
                Finish();
                return;
            }

            // Stopping uses the same host: wait DelayToStop seconds, stop the system, then Finish.
            _monoBehaviour.StartCoroutine(WaitThenStopVfx());
        }

        private IEnumerator WaitThenStopVfx()
        {
            yield return new WaitForSeconds(DelayToStop);

            _particleSystem.Stop();
            Finish();
        }
    }
}
