/*
 * Teleports the owner's NavMeshAgent onto the transform that NavHelper returns for the chosen
 * NavTarget. OnEnter resolves the target transform, then the agent, then calls SetDestination,
 * which warps and finishes. If either the transform or the agent is missing, nothing moves and
 * Finish is not called, leaving OnUpdate to run.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.AI)]
	public class NavAgentWarp : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(NavMeshAgent))]
		public FsmOwnerDefault FsmOwnerGameObject;

        public NavHelper.NavTarget NavTarget;

        [Tooltip("Trigger event when path is computed (pathPending flag)")]
		public FsmEvent PathPendingDoneEvent;

		private NavMeshAgent _navMeshAgentInstance;

        private Transform _targetTransform;

		/// <summary>
		/// When the owner target resolves to null, _navMeshAgentInstance keeps whatever value it
		/// had before.
		/// </summary>
		void _getAgent()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(FsmOwnerGameObject);
			if (go == null)
			{
				return;
			}

			_navMeshAgentInstance = go.GetComponent<NavMeshAgent>();
		}

		public override void Reset()
		{
			FsmOwnerGameObject = null;
		    NavTarget = NavHelper.NavTarget.None;
		    PathPendingDoneEvent = null;
        }

		#region Methods

		public override void OnEnter()
		{
		    if (NavTarget == NavHelper.NavTarget.None)
		    {
                TORBENIADebug.LogError("Nav target is not set."); 
		    }
		    else
		    {
                _targetTransform = NavHelper.Instance.GetNavTransform(NavTarget);
		    }

            _getAgent();
		    SetDestination();
        }

        public override void OnUpdate()
		{
			// This fires on every update where pathPending is false, not just once.
			if (!_navMeshAgentInstance.pathPending)
			{
				Fsm.Event(PathPendingDoneEvent);
			}
		}

		void SetDestination()
		{
            // Without a target transform or an agent the warp is skipped and the action stays
            // unfinished.
            if(_targetTransform == null || _navMeshAgentInstance == null) return;

			_navMeshAgentInstance.Warp(_targetTransform.position);

		    Finish();
        }

		#endregion
    }
}
