using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object that goes back to its state at the last checkpoint. SaveObjects (a checkpoint is saved) lets
/// every live instance snapshot itself through Save; ResetObjects (the checkpoint is loaded) gives each
/// snapshotted instance its state back through Reset; Init (the mission is left or started again) forgets
/// the snapshot. Subclasses keep their state in the saved* fields.
/// </summary>
public class SaveableObject : MonoBehaviour
{
    static readonly List<SaveableObject> objects = new List<SaveableObject>();

    /// <summary>Whether a checkpoint snapshot exists.</summary>
    public static bool Saved { get; private set; }

    bool hasSnapshot;

    protected bool saved_active;
    protected bool savedKilled;
    protected float savedLife;
    protected Transform savedParent;
    protected Vector3 savedTransformPosition;
    protected Quaternion savedTransformRotation;
    protected Vector3 savedLocalPosition1;
    protected Vector3 savedLocalPosition2;
    protected Quaternion savedLocalRotation1;
    protected Quaternion savedLocalRotation2;

    protected virtual void Awake()
    {
        if (!objects.Contains(this))
            objects.Add(this);
    }

    protected virtual void Start()
    {
    }

    /// <summary>Snapshots the state the base class keeps: whether the object is active, and where it is.</summary>
    protected virtual void Save()
    {
        saved_active = gameObject.activeSelf;
        savedParent = transform.parent;
        savedTransformPosition = transform.position;
        savedTransformRotation = transform.rotation;
    }

    /// <summary>Each subclass puts back its own state from the saved* fields; the base class restores nothing.</summary>
    protected virtual void Reset()
    {
    }

    /// <summary>Health left as a share of the full health (1 for an object without health).</summary>
    public virtual float GetHPRate()
    {
        return 1f;
    }

    static void RemoveDestroyed()
    {
        objects.RemoveAll(o => o == null);
    }

    public static void SaveObjects()
    {
        RemoveDestroyed();
        foreach (SaveableObject o in objects.ToArray())
        {
            o.Save();
            o.hasSnapshot = true;
        }
        Saved = true;
    }

    public static void ResetObjects()
    {
        RemoveDestroyed();
        foreach (SaveableObject o in objects.ToArray())
        {
            if (o.hasSnapshot)
                o.Reset();
        }
    }

    public static void Init()
    {
        RemoveDestroyed();
        foreach (SaveableObject o in objects)
            o.hasSnapshot = false;
        Saved = false;
    }

    /// <summary>
    /// Has the helicopter snapshot its weapons' ammunition again (after a checkpoint load has restored it).
    /// </summary>
    public static void SavedAmmo()
    {
        if (CGame.gameManager != null && CGame.gameManager.helicopter != null)
            CGame.gameManager.helicopter.SaveAmmos();
    }
}
