/*
 * Sets up one piece of luggage. Awake copies weight into the Rigidbody mass, and the two
 * properties fetch the movement and collision components on first use and cache them. SpawnDisplay
 * picks a random skin, parents a copy under this object and tints its material. The collision and
 * movement code later reads the coins, time and Visual set here.
 */
using UnityEngine;

using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BGLuggageMovement))]
[RequireComponent(typeof(BGLuggageCollision))]
public class BGBaggage : MonoBehaviour {
	[Range(0, 50)]
	public int coins;
	[Range(0, 100)]
	public float weight;
	[Range(0, 10)]
	public float time;
	public BGBaggageType CurrentBaggageType;
	[HideInInspector]
	public GameObject Visual;
	private Renderer _renderer;

	void Awake() {
		Rigidbody rigidbody = this.CheckComponentExists<Rigidbody>();
		// Mass is copied once at Awake, so later edits to weight don't reach the Rigidbody.
		rigidbody.mass = weight;
	}

	public BGLuggageMovement LuggageMovement {
		get {
			if(_luggageMovment == null) {
				this.CheckComponentExists<BGLuggageMovement>(ref _luggageMovment);
			}
			return _luggageMovment;
		}
	}

	public BGLuggageCollision LuggageCollision {
		get {
			if(_luggageCollision == null) {
				this.CheckComponentExists<BGLuggageCollision>(ref _luggageCollision);
			}
			return _luggageCollision;
		}
	}

	public void SpawnDisplay() {
		// The int overload of Random.Range excludes its upper bound, so any skin can be picked;
		// VisualDisplays needs at least one entry.
		int index = Random.Range(0, VisualDisplays.Length);

		Visual = Instantiate(VisualDisplays[index].Template);
		Visual.transform.SetParent(transform);
		Visual.transform.localPosition = Vector3.zero;
		Visual.transform.localRotation = Quaternion.identity;
		_renderer = Visual.GetComponent<Renderer>();

		// Each call appends another suffix, so calling twice gives a name like "Bag_A_B".
		name = string.Format("{0}_{1}", name, VisualDisplays[index].Template.name);

		if(VisualDisplays[index].isColorChangeable) {
			// The three channels always sum to 255. For example, 100 and 60 leave 95, giving about
			// (0.39, 0.24, 0.37).
			int firstColor = TORBENIASingleton<BGLuggageManager>.Instance.GetRandomNumberForColor(255);
			int secondColor = TORBENIASingleton<BGLuggageManager>.Instance.GetRandomNumberForColor(255 - firstColor);
			int lastColor = 255-secondColor-firstColor;
			_renderer.material.SetColor("_GColor", new Color(firstColor/255f, secondColor/255f, lastColor/255f));
		} else {
			_renderer.material.SetColor("_GColor", Color.white);
		}
	}

	public BaggageSkin[] VisualDisplays;

    private BGLuggageMovement _luggageMovment;
    private BGLuggageCollision _luggageCollision;

	[System.Serializable]
	public class BaggageSkin {
		public GameObject Template;
		public bool isColorChangeable;
	}

}
