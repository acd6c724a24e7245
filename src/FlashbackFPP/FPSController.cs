/*
 * Runs the player's shotgun in the shooting section. Each unpaused frame Update regenerates
 * health, passes movement to the weapon animator, checks whether an enemy is under the crosshair,
 * and either advances a reload or handles firing with a cooldown. Shoot casts six spread rays
 * toward the crosshair, spawns impacts, and calls OnHit on an enemy once per ray that struck it.
 * OnHit lowers health, briefly locks movement, and at zero health fades out and reloads the
 * current scene.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackFPP
{
	public class FpsController : MonoBehaviour
	{
		public static FpsController instance;

		public bool EnemyInSights { get; set; }
		
		/// <summary>
		/// Health runs 0 to 1; each hit removes 0.05, so a full bar lasts 20 hits without
		/// regeneration.
		/// </summary>
		private float health = 1f;
		
		private bool canShoot = true;
		public bool CanShoot
		{
			get { return (canShoot && !reloading); }
		}
		
		private int ammo = CLIP_SIZE;
		public int Ammo
		{
			get { return ammo; }
		}
		
		private bool reloading;
		private float reloadTimer = RELOAD_TIME;
		private const float RELOAD_TIME = 0.35f;
		
		public float ReloadProgress
		{
			// Reads 1 when not reloading, because the timer is parked at RELOAD_TIME; during a
			// reload it climbs from 0 toward 1 over 0.35 s.
			get { return reloadTimer / RELOAD_TIME; }
		}
		
		private bool weaponActive = true;

		[SerializeField]
		private Animator weaponAnim;

		[SerializeField]
		private GameObject impactPrefab;
		
		[SerializeField]
		private Transform crosshair;
		
		private float shotTimer = 0;
		private const float SHOT_COOLDOWN = 0.2f;
		private const float SHOT_SPREAD = 3f;
		private const int CLIP_SIZE = 6;

		/// <summary>
		/// Regeneration starts once 3 s pass without a hit, then adds 0.15 per second: from 0.5
		/// health a full bar takes about 3.3 s more.
		/// </summary>
		private float rechargeTimer = 0f;
		private const float RECHARGE_TIME = 3.0f;
		private const float RECHARGE_RATE = 0.15f;
		
		private bool dying;
		public float Health
		{
			get { return health; }
		}

		private List<FpsEnemy> hitEnemies = new List<FpsEnemy>();
		
		void Awake()
		{
			instance = this;
		}

		public void OnHit()
		{
			rechargeTimer = 0f;
			
			health -= 0.05f;
			
			// Movement stays locked for 0.25 s after a survivable hit; a fatal hit leaves it
			// locked.
			FirstPersonController.instance.SetMoveMode(FirstPersonController.MovementMode.Locked);
			
			if (health <= 0)
			{
				if (!dying)
				{
					Die();
				}
			}
			else
			{
				FPPCameraController.instance.ShakeCamera(0.1f, 0.05f, float.MaxValue, SHOT_COOLDOWN);
				AudioController.Instance.PlaySoundAtLimitedFrequency("Rocky_Punch", 0.1f, 1f, 1f, string.Empty);
				FpsHud.instance.OnPlayerHit();

				CustomCoroutine.WaitThenExecute(0.25f, () => { UnlockMovement(); } );
			}
		}
		
		private void UnlockMovement()
		{
			FirstPersonController.instance.SetMoveMode(FirstPersonController.MovementMode.Default);
		}

		public void SetWeaponActive(bool active)
		{
			weaponActive = active;
			
			if (!weaponActive)
			{
				weaponAnim.SetBool("away", true);
			}
			else
			{
				weaponAnim.SetBool("away", false);
			}
		}
		
		public void Shoot()
		{
			// Shoot does not check ammo or cooldown itself; Update calls it only when both allow.
			ammo--;
			
			weaponAnim.Play("Fire", 0, 0f);
			AudioController.Instance.PlaySoundWithPitch("gunshot_shotgun", 1.0f, 0.5f);
			
			RaycastHit hit;
			Vector3 direction = crosshair.transform.position - this.transform.position;

			// clear out multi-hit list. (for shotgun)
			hitEnemies.Clear();

			// Fires CLIP_SIZE rays, six, each turned by up to ±3° about three axes.
			for (int i = 0; i < CLIP_SIZE; ++i)
			{
				Vector3 dir = Quaternion.AngleAxis(Random.Range(-SHOT_SPREAD, SHOT_SPREAD), Vector3.down) * Quaternion.AngleAxis(Random.Range(-SHOT_SPREAD, SHOT_SPREAD), Vector3.back) * Quaternion.AngleAxis(Random.Range(-SHOT_SPREAD, SHOT_SPREAD), Vector3.left) * direction;

				if (Physics.Raycast(this.transform.position, dir.normalized, out hit, 1000f, LayerMask.GetMask(new string[]{"Enemy", "Barrier"})))
				{
					GameObject impact = Instantiate(impactPrefab);
					// Placed one unit back along the ray from the hit point, and destroyed after 2
					// s.
					impact.transform.position = hit.point - dir.normalized;
					Destroy(impact, 2.0f);

					// shooting an enemy will not stop the raycasting. This allows you to shoot multiple enemies inline.
					if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Enemy"))
					{
						FpsEnemy enemy = hit.transform.GetComponent<FpsEnemy>();
						enemy.OnProjectileHit(hit.point);

						hitEnemies.Add(enemy);
					}
				}
			}

			// Runs after every ray, so all OnProjectileHit calls come before any OnHit; three
			// pellets on one enemy give three OnHit calls.
			foreach (FpsEnemy enemy in hitEnemies)
			{
				enemy.OnHit();
			}

			if (hitEnemies.Count > 0)
			{
				FpsHud.instance.OnEnemyHit();
			}
			else
			{
				FpsHud.instance.OnPlayerShoot();	
			}
		}
		
		private void Die()
		{
			dying = true;

			// Disable controls.
			enabled = false;

			// Fade out to black.
			FPPCameraController.instance.Effects.FadeOut(Color.black, 1f);

			// Stop movement music.
			AudioController.Instance.SetLoopCutoff(100f);

			// Display die text (if drone type encounter).

			FPPScene6 scene6 = FPPScene.instance as FPPScene6;

			if (scene6 != null)
			{
				scene6.OnPlayerDied();
				FpsHud.instance.OnPlayerDie();
			}

			// The scene load finishes 1.25 s later, after the one-second fade.
			SceneLoader.StartAsyncLoad(SceneLoader.CurrentScene);
			CustomCoroutine.WaitThenExecute(1.25f, () =>
			{
				SceneLoader.CompleteAsyncLoad();
			});
		}
		
		private void UpdateHealth()
		{
			rechargeTimer += Time.deltaTime;
			if (rechargeTimer > RECHARGE_TIME)
				health = Mathf.Clamp(health + RECHARGE_RATE * Time.deltaTime, 0, 1.0f);
		}
		
		void Update()
		{
			if(InGameOptions.Paused)
			{
				return;
			}

			if (!dying)
				UpdateHealth();

			// Set running animation
			bool running = FirstPersonController.instance.IsMoving;
			weaponAnim.SetBool("running", running);
			
			// Check if there is an enemy in the way of the shot
			RaycastHit hit;
			Vector3 direction = crosshair.transform.position - this.transform.position;
			
			if (Physics.Raycast(this.transform.position, direction, out hit, 1000f, LayerMask.GetMask(new string[] { "Enemy" })))
				EnemyInSights = true;
			else
				EnemyInSights = false;
			
			// Reloading
			if (ammo == 0 || (Input.GetButtonDown("SpacemarineReload") && ammo != CLIP_SIZE))
			{
				// Entered on an empty clip or a reload press with a partly used clip; setting ammo
				// to 0 keeps this branch running every frame until the reload ends. Example: once
				// the timer passes 0.35 s the clip refills to 6.
				if (!reloading)
				{
					reloading = true;
					ammo = 0;
					weaponAnim.SetTrigger("reload");
					
					reloadTimer = 0;
				}
				else
				{
					reloadTimer += Time.deltaTime;
					
					if (reloadTimer > RELOAD_TIME)
					{
						reloading = false;
						ammo = CLIP_SIZE;
						// Parked at RELOAD_TIME so ReloadProgress reads 1 until the next reload.
						reloadTimer = RELOAD_TIME;
					}
				}
			}

			// Shooting
			else if (weaponActive)
			{
				// After a shot, canShoot stays false until 0.2 s pass, then the click plays; this
				// timer only counts while the weapon is active and not reloading.
				if (canShoot)
				{
					if (Input.GetButtonDown("Confirm"))
					{
						this.Shoot();
						canShoot = false;
					}
				}
				else
				{
					shotTimer += Time.deltaTime;
					
					if (shotTimer > SHOT_COOLDOWN)
					{
						shotTimer = 0;
						canShoot = true;
						
						AudioController.Instance.PlaySound("Gun_Click");
					}
				}
			}

		}
	}
}
