// Stand-in for PolyNavAgent (PolyNav 2D, global namespace): an agent that moves straight to its goal.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves its transform in a straight line to the goal set by SetDestination at maxSpeed units per
/// second, each Update, and raises OnDestinationReached on arrival (within stoppingDistance).
/// </summary>
public class PolyNavAgent : MonoBehaviour
{
    public float maxSpeed = 3.5f;
    public float stoppingDistance = 0.1f;

    private PolyNav2D _map;
    private readonly List<Vector2> _activePath = new List<Vector2>();
    private Vector2 _primeGoal;

    /// <summary>
    /// Raised once when the agent arrives at its goal.
    /// </summary>
    public event Action OnDestinationReached;

    /// <summary>
    /// The map the agent paths on; when unset, the scene's first PolyNav2D.
    /// </summary>
    public PolyNav2D map
    {
        get
        {
            if (_map == null)
            {
                _map = FindObjectOfType<PolyNav2D>();
            }
            return _map;
        }
        set { _map = value; }
    }

    /// <summary>
    /// The points still to reach, next first; the last is the goal.
    /// </summary>
    public List<Vector2> activePath
    {
        get { return _activePath; }
    }

    /// <summary>
    /// True while there are points left to reach.
    /// </summary>
    public bool hasPath
    {
        get { return _activePath.Count > 0; }
    }

    /// <summary>
    /// The goal of the last SetDestination.
    /// </summary>
    public Vector2 primeGoal
    {
        get { return _primeGoal; }
    }

    private Vector2 Position
    {
        get { return transform.position; }
    }

    /// <summary>
    /// Sets the goal. An agent already within stoppingDistance of it arrives at once. Setting
    /// the goal it is already heading to keeps the path. Always succeeds, as the way is straight.
    /// </summary>
    public bool SetDestination(Vector2 goal)
    {
        _primeGoal = goal;
        if (Vector2.Distance(Position, goal) <= stoppingDistance)
        {
            _activePath.Clear();
            Arrive();
            return true;
        }
        if (hasPath && _activePath[_activePath.Count - 1] == goal)
        {
            return true;
        }
        _activePath.Clear();
        _activePath.Add(goal);
        return true;
    }

    /// <summary>
    /// Drops the path; the agent stays where it is.
    /// </summary>
    public void Stop()
    {
        _activePath.Clear();
    }

    private void Update()
    {
        if (!hasPath)
        {
            return;
        }

        Vector2 next = _activePath[0];
        Vector2 moved = Vector2.MoveTowards(Position, next, maxSpeed * Time.deltaTime);
        Vector3 position = transform.position;
        transform.position = new Vector3(moved.x, moved.y, position.z);

        if (Vector2.Distance(moved, next) <= (_activePath.Count == 1 ? stoppingDistance : 0f))
        {
            _activePath.RemoveAt(0);
            if (_activePath.Count == 0)
            {
                Arrive();
            }
        }
    }

    private void Arrive()
    {
        if (OnDestinationReached != null)
        {
            OnDestinationReached();
        }
    }
}
