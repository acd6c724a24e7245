/*
 * A grenade that is spawned held under a parent, thrown with a physics velocity, and explodes when
 * a two-second fuse started by Spawn runs out. Update counts the fuse down and feeds it to the
 * Animator. Explode spawns the explosion prefab, and LateUpdate destroys the grenade one second
 * later.
 */
using UnityEngine;

public class Grenade : MonoBehaviour
{
    public GameObject DefaultExplosion;
    private SpriteRenderer[] _spriteRenderers;
    private Animator _animator;
    private Rigidbody2D _rigidbody2D;

    private bool _alive = false;
    /// <summary>
    /// float.MaxValue keeps LateUpdate's destroy check false until Explode records a real time.
    /// </summary>
    private float _explodeTime = float.MaxValue;

    private int _preThrowSortOrder = 3;
    private int _postThrowSortOrder = 10000;
    private string _preThrowSortLayer = "Characters";
    private string _postThrowSortLayer = "GroundObjects";

    private float _lifeTime = 2;
    private float _timeRemaining = 0;

    private readonly int _timeRemainingHash = Animator.StringToHash("TimeRemaining");
    private readonly int _spawnHash = Animator.StringToHash("Spawn");

    public void Spawn(Transform parent, Vector3 localOffset)
    {
        // Activating first lets Awake fill in the component references before they are used below.
        gameObject.SetActive(true);
        transform.parent = parent;
        transform.localPosition = localOffset;
        transform.localRotation = Quaternion.identity;

        // While held, the body is kinematic and uninterpolated, so it follows the parent exactly;
        // Throw switches both back.
        _rigidbody2D.isKinematic = true;
        _rigidbody2D.interpolation = RigidbodyInterpolation2D.None;

        SetSpriteSorting(_preThrowSortLayer, _preThrowSortOrder);
        _alive = true;

        _animator.SetTrigger(_spawnHash);

        _timeRemaining = _lifeTime;
    }

    public void Throw(Vector3 velocity)
    {
        // The fuse is not reset here, so a grenade held for 1.5 seconds explodes 0.5 seconds after
        // the throw.
        transform.parent = null;

        _rigidbody2D.isKinematic = false;
        _rigidbody2D.velocity = velocity;
        _rigidbody2D.interpolation = RigidbodyInterpolation2D.Interpolate;

        SetSpriteSorting(_postThrowSortLayer, _postThrowSortOrder);
    }

    private void SetSpriteSorting(string layerName, int sortOrder)
    {
        for (int i = 0; i < _spriteRenderers.Length; i++)
        {
            _spriteRenderers[i].sortingLayerName = layerName;
            _spriteRenderers[i].sortingOrder = sortOrder;
        }
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _rigidbody2D = GetComponent<Rigidbody2D>();
        // Requires a child named sprites; its renderers are the ones re-sorted on spawn and on
        // throw.
        _spriteRenderers = transform.Find("sprites").GetComponentsInChildren<SpriteRenderer>();
    }

    private void Update()
    {
        if (InGameOptions.Paused) return;

        _timeRemaining -= Time.deltaTime;
        _animator.SetFloat(_timeRemainingHash, _timeRemaining);

        // _alive prevents a repeat explosion, and before Spawn the countdown runs below zero
        // without effect.
        if (_alive && _timeRemaining <= 0)
        {
            Explode();
        }
    }

    private void LateUpdate()
    {
        if (InGameOptions.Paused) return;

        // The grenade is destroyed one second after exploding.
        if (!_alive && Time.time > _explodeTime + 1)
        {
            Destroy(gameObject);
        }
    }

    public void Explode()
    {
        _alive = false;
        _explodeTime = Time.time;

        GameObject explosion = Instantiate(DefaultExplosion);
        explosion.transform.position = transform.position;
        explosion.transform.parent = null;
        explosion.SetActive(true);

        explosion.GetComponent<Animator>().SetTrigger(_spawnHash);
        explosion.GetComponent<MultiParticle>().PlayAll();

        Destroy(explosion, 5);
    }
}
