/*
 * Clicking plays a small tap sound, then destroys target or, when unset, this object.
 */
using UnityEngine;

public class ClickToDestroy : MonoBehaviour {

	public GameObject target;

	void OnClick(){
		SoundManager.Instance.SEPlay(SoundManager.TAP_SMALL);

		if(target != null){
			Destroy(target);
		}else{ 
			Destroy(gameObject);
		}
	}
}
