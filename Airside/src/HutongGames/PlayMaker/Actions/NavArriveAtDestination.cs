/*
 * Watches the owner's NavMeshAgent each update and signals arrival near its destination. OnEnter
 * caches the agent. OnUpdate finishes the action when the agent has no path, and sends
 * EventOnArrival once the remaining distance is small enough.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.AI)]
	[Tooltip("Fires event when we get next to destination. \nNOTE: The Game Object must have a NavMeshAgent component attached.")]
	public class NavArriveAtDestination : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(NavMeshAgent))]
		[Tooltip("The Game Object to work with. NOTE: The Game Object must have a NavMeshAgent component attached.")]
		public FsmOwnerDefault FsmOwnerGameObject;

		public FsmEvent EventOnArrival;
		private NavMeshAgent _navMeshAgentInstance;
		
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
		}

		#region Methods

		public override void OnEnter()
		{
			_getAgent();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			// no path. Exit.
			if (!_navMeshAgentInstance.hasPath)
			{
				Finish();
			}

			// The threshold is three quarters of stoppingDistance: with stoppingDistance 2,
			// arrival fires at a remaining distance of 1.5 or less. Stop and ResetPath run before
			// the event, so the agent is halted with no path when the event is handled.
			if (_navMeshAgentInstance.remainingDistance <= _navMeshAgentInstance.stoppingDistance * 0.75f)
			{
				_navMeshAgentInstance.Stop();
				_navMeshAgentInstance.ResetPath();
				Fsm.Event(EventOnArrival);
			}
		}

        #endregion
    }
}
