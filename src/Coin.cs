/*
 * Throws the coin out with a random velocity on enable, then after 0.5 s steers it toward the
 * helicopter while the game is in progress, and adds its loot to the collected total when it
 * touches the player.
 */
using UnityEngine;

public class Coin : MonoBehaviour
{
	private Transform tr;

	private Rigidbody rb;

	private Rigidbody helibody;

	private Transform heliTransform;

	public int loot = 1;

	public float suckRadius;

	private float timer = 0.5f;

	private float sqrSuckRadius;

	private void Start()
	{
	}

	private void OnEnable()
	{
		timer = 0.5f;
		rb = GetComponent<Rigidbody>();
		// Multiplying by mass / fixedDeltaTime turns the vector into a velocity change for one
		// physics step: up 10 units/s, plus up to 10 sideways on each axis.
		rb.AddForce(new Vector3(Random.Range(-10f, 10f), 10f, Random.Range(-10f, 10f)) * (rb.mass / Time.fixedDeltaTime));
		tr = base.transform;
		helibody = CGame.gameManager.helicopter.GetComponent<Rigidbody>();
		heliTransform = helibody.GetComponent<Transform>();
		// Overrides any Inspector value; sqrSuckRadius is computed but FixedUpdate never reads it.
		suckRadius = 10000f;
		sqrSuckRadius = suckRadius * suckRadius;
	}

	private void FixedUpdate()
	{
		// Fetches the helicopter again if the cached body is missing.
		if (!helibody)
		{
			helibody = CGame.gameManager.helicopter.GetComponent<Rigidbody>();
			heliTransform = helibody.GetComponent<Transform>();
		}
		Vector3 toHeli = heliTransform.position - tr.position;
		if (timer < 0f && CGame.gameManager.State == GameManager.eState.inprogress)
		{
			Vector3 relativeVelocity = rb.velocity - helibody.velocity;
			// Velocity becomes the helicopter's velocity plus 25 toward it in a single step; with
			// both at rest and the helicopter straight ahead, the coin moves at 25 units/s along
			// that line.
			rb.AddForce((toHeli.normalized * 25f - relativeVelocity) * rb.mass / Time.fixedDeltaTime);
		}
		timer -= Time.fixedDeltaTime;
	}

	private void OnCollisionEnter(Collision other)
	{
		if (other.gameObject.tag == "Player")
		{
			CGame.gameManager.CollectedCoins += loot;
			CGame.gameManager.hud.UpdateCoins();
			// Disabled rather than destroyed, so OnEnable can throw the coin again.
			base.gameObject.SetActive(false);
			rb.Sleep();
		}
	}
}
