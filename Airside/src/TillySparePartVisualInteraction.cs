/*
 * Hides a background image while the player has a spare part and shows it otherwise, reading
 * PlayerDataManager at Start; GetSparePart takes a random part from TillyController and triggers
 * its click handling.
 */
using TORBENIA.UnityExtensions;


using UnityEngine;
using UnityEngine.UI;

	public class TillySparePartVisualInteraction : TORBENIASingleton<TillySparePartVisualInteraction>
	{
		public Image BackgroundImageComponent;

		private void Start()
		{
			MonobehaviourHelpers.CheckReferenceSet(this, BackgroundImageComponent);

			UpdateImageState(PlayerDataManager.Instance.HasSparePart());
		}

		public void UpdateImageState(bool hasPart)
		{
			if (hasPart)
			{
				BackgroundImageComponent.gameObject.SetActive(false);
			}
			else
			{
				BackgroundImageComponent.gameObject.SetActive(true);
			}
		}

		public void GetSparePart()
		{
			TillySparePartConsumable part = TillyController.Instance.GetRandomPart();
			
			part.ClickedOnConsumable();
		}
	}
