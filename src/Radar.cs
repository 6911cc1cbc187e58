using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// HUD radar: a blip per object added, placed by the object's offset from the helicopter and
/// coloured by its relation. radarMode picks what shows: the targets, the landing zones (safe
/// zones and build points), or the two in turn.
/// </summary>
public class Radar : MonoBehaviour
{
    private class RadarObject
    {
        public GameObject target;
        public eRelation relation;
        public bool isLandingZone;
        public bool highlighted;
        public Image blip;
    }

    public eRadarMode radarMode = eRadarMode.eRM_ShowTargets;
    public Image p_blip;
    /// <summary>
    /// World distance shown at the radar's edge, and the radar's radius on screen.
    /// </summary>
    public float range = 150f;
    public float radius = 50f;
    /// <summary>
    /// Seconds each half is shown in eRM_Alternating.
    /// </summary>
    public float alternateTime = 1f;

    private readonly List<RadarObject> objects = new List<RadarObject>();
    /// <summary>
    /// Set by HighlightEnemies: enemies, also those added later, are shown as wanted enemies.
    /// </summary>
    private bool enemiesWanted;

    public void Add(GameObject go, eRelation relation)
    {
        RadarObject o = Find(go.transform);
        if (o == null)
        {
            o = new RadarObject { target = go, isLandingZone = go.GetComponent<SafeZone>() != null };
            o.blip = Instantiate(p_blip);
            o.blip.transform.SetParent(transform, false);
            objects.Add(o);
        }
        o.relation = relation;
        if (enemiesWanted && relation == eRelation.eR_Enemy)
        {
            o.relation = eRelation.eR_WantedEnemy;
            o.highlighted = true;
        }
        Refresh(o);
    }

    public void Remove(Transform t)
    {
        RadarObject o = Find(t);
        if (o == null)
            return;
        Destroy(o.blip.gameObject);
        objects.Remove(o);
    }

    public void HighLight(Transform t, bool highlight)
    {
        RadarObject o = Find(t);
        if (o == null)
            return;
        o.highlighted = highlight;
        Refresh(o);
    }

    public void SetRelation(GameObject go, eRelation relation)
    {
        RadarObject o = Find(go.transform);
        if (o == null)
            return;
        o.relation = relation;
        Refresh(o);
    }

    public void HighlightEnemies()
    {
        enemiesWanted = true;
        foreach (RadarObject o in objects)
        {
            if (o.relation == eRelation.eR_Enemy || o.relation == eRelation.eR_WantedEnemy)
                Add(o.target, eRelation.eR_Enemy);
        }
    }

    /// <summary>
    /// The blip that stands for t on the radar, or null.
    /// </summary>
    public GameObject GetRadarObject(Transform t)
    {
        RadarObject o = Find(t);
        return o == null ? null : o.blip.gameObject;
    }

    /// <summary>
    /// The first tracked object with that relation (the object, not its blip), or null.
    /// </summary>
    public GameObject GetFirstGameObjectByRelation(eRelation relation)
    {
        RadarObject o = objects.Find(x => x.target != null && x.relation == relation);
        return o == null ? null : o.target;
    }

    /// <summary>
    /// The blip of the first highlighted object with that relation, or null.
    /// </summary>
    public GameObject GetFirstHighlighted(eRelation relation)
    {
        RadarObject o = objects.Find(x => x.target != null && x.highlighted && x.relation == relation);
        return o == null ? null : o.blip.gameObject;
    }

    private RadarObject Find(Transform t)
    {
        return objects.Find(x => x.target != null && x.target.transform == t);
    }

    private void Refresh(RadarObject o)
    {
        switch (o.relation)
        {
            case eRelation.eR_Enemy: o.blip.color = Color.red; break;
            case eRelation.eR_WantedEnemy: o.blip.color = Color.yellow; break;
            case eRelation.eR_Friendly: o.blip.color = Color.green; break;
            default: o.blip.color = Color.gray; break;
        }
        float scale = o.highlighted ? 1.5f : 1f;
        o.blip.transform.localScale = new Vector3(scale, scale, scale);
    }

    private void Update()
    {
        // Objects destroyed without Remove lose their blip here.
        for (int i = objects.Count - 1; i >= 0; i--)
        {
            if (objects[i].target == null)
            {
                Destroy(objects[i].blip.gameObject);
                objects.RemoveAt(i);
            }
        }
        if (CGame.gameManager == null || CGame.gameManager.helicopter == null)
            return;

        bool showZones = radarMode == eRadarMode.eRM_ShowLandingZone
            || (radarMode == eRadarMode.eRM_Alternating && (int)(Time.time / alternateTime) % 2 == 1);
        Vector3 heli = CGame.gameManager.helicopter.transform.position;
        foreach (RadarObject o in objects)
        {
            o.blip.gameObject.SetActive(o.target.activeInHierarchy && o.isLandingZone == showZones);
            Vector3 offset = (o.target.transform.position - heli) / range;
            offset.z = 0f;
            // Objects out of range stay on the radar's edge in their direction.
            if (offset.magnitude > 1f)
                offset = offset.normalized;
            o.blip.transform.localPosition = offset * radius;
        }
    }
}
