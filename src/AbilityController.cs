/*
 * Loads every ability effect prefab and sound clip from Resources into name-keyed dictionaries at
 * start, then uses them to spawn and voice abilities. CastAbility instantiates the prefab found
 * under the ability name, hands the spawned Ability its target point and the caster's
 * PlayerController, and plays the matching clip on the caster's AudioSource.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AbilityController : MonoBehaviour
{

    public Dictionary<string, GameObject> abilityVFX;
    public Dictionary<string, AudioClip> abilitySounds;
    public static bool reachedDest = false;

    // Use this for initialization
    void Start()
    {
        abilityVFX = new Dictionary<string, GameObject>();
        abilitySounds = new Dictionary<string, AudioClip>();

        GameObject[] fx = Resources.LoadAll<GameObject>("Abilities VFX/Prefabs");
        AudioClip[] sfx = Resources.LoadAll<AudioClip>("Abilities SFX");
        // Prefabs and clips are paired by array index, and each is keyed by its asset name, so a
        // duplicate name makes Add throw.
        for(int i = 0; i < fx.Length; i++)
        {
            abilityVFX.Add(fx[i].name, fx[i]);
            abilitySounds.Add(sfx[i].name, sfx[i]);
        }
        // Only the local arrays are cleared; the dictionaries still hold the loaded assets.
        Array.Clear(fx, 0 , fx.Length);
        Array.Clear(sfx, 0 , sfx.Length);
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void CastAbility(string abilityName, Vector3 initpoint, Vector3 endPoint, NetworkIdentity caster)
    {
        // An abilityName missing from abilityVFX throws KeyNotFoundException before anything is
        // spawned.
        var ability = Instantiate(abilityVFX[abilityName], initpoint, Quaternion.identity) as GameObject;
        var script = ability.GetComponent<Ability>();
        script.SetUp(abilityName, endPoint, caster.GetComponent<PlayerController>());
        caster.GetComponent<AudioSource>().clip = abilitySounds[abilityName];
        caster.GetComponent<AudioSource>().Play();
    }

}
