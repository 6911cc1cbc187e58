/*
 * Gives the Animation's default clip a random speed between minSpeed and maxSpeed at start, then
 * removes itself.
 */
using UnityEngine;

public class RandomAnimationSpeed : MonoBehaviour {
	
	public float minSpeed;
	public float maxSpeed;

	void Start () 
	{
		Animation animation = GetComponent<Animation>();
		animation[animation.clip.name].speed = Random.Range(minSpeed, maxSpeed);
		// destroy us
		Destroy(GetComponent<RandomAnimationSpeed>());
	}
}
