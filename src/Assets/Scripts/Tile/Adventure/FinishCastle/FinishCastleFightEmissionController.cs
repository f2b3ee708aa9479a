/*
 * Plays a fight burst effect in which symbols fly out from the object in random directions around
 * its z angle while a dust emitter pulses on and off for a given time. Play starts the dust loop
 * without waiting and yields on the symbol loop, so a caller yielding on Play resumes when symbols
 * stop spawning, while dust and in-flight symbols may still run. Each symbol is a copy of
 * CharacterTextMesh that grows, spins and moves, then is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinishCastleFightEmissionController : MonoBehaviour {

    public TextMesh CharacterTextMesh;
    public ParticleEmitter DustParticle;

    /// <summary>
    /// Emission is turned off before the emitter is enabled so that dust appears only during
    /// pulseDust's on phases.
    /// </summary>
    private void Awake() {
        DustParticle.emit = false;
        DustParticle.gameObject.SetActive(true);
    }

    public IEnumerator Play(float duration) {
        StartCoroutine(pulseDust(duration));
        yield return StartCoroutine(emitCharacters(duration));
    }

    private IEnumerator emitCharacters(float duration) {
        float baseAngle = transform.eulerAngles.z;
        string characters = "!@#$%&*?";
        // A symbol is still emitted when 0.2 s remains, and the loop then ends at -0.3 after a 0.5
        // s wait.
        while (duration > 0.0f) {
            Vector3 emitDirection = Vector3.zero;
            // The spread is ±40 degrees around the object's z rotation, turned into a unit vector
            // in the XY plane.
            float angle = (baseAngle + UnityEngine.Random.Range(-40.0f, 40.0f)) * Mathf.Deg2Rad;
            emitDirection.x = Mathf.Cos(angle);
            emitDirection.y = Mathf.Sin(angle);
            float emitDuration = UnityEngine.Random.Range(0.5f, 0.75f);
            string character = characters[UnityEngine.Random.Range(0, characters.Length)].ToString();
            StartCoroutine(emitCharacter(emitDirection, emitDuration, character));

            float delayDuration = UnityEngine.Random.Range(0.35f, 0.55f);
            yield return new WaitForSeconds(delayDuration);
            duration -= delayDuration;
        }
    }

    private IEnumerator emitCharacter(Vector3 direction, float duration, string character) {
        GameObject obj = Instantiate(CharacterTextMesh.gameObject) as GameObject;
        obj.SetActive(true);
        obj.transform.parent = transform;
        obj.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
        obj.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
        obj.GetComponentInChildren<TextMesh>().text = character;

        StartCoroutine(Vector3Easing.ScaleTo(obj.transform, new Vector3(12.0f, 12.0f, 12.0f), duration, Vector3Easing.EaseTypeEnum.Linear));
        // One to three full turns with a random sign, so 1.5 gives 540 or -540 degrees.
        float rotationAngle = 360.0f * UnityEngine.Random.Range(1.0f, 3.0f) * (UnityEngine.Random.value > 0.5f ? -1 : 1);
        StartCoroutine(Vector3Easing.RotateBy(obj.transform, new Vector3(0.0f, 0.0f, rotationAngle), duration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        float distance = UnityEngine.Random.Range(350.0f, 500.0f);
        Vector3 toPosition = obj.transform.position + direction * distance;
        // Scale and rotation use the same duration, so only the move is awaited before the copy is
        // destroyed.
        yield return StartCoroutine(Vector3Easing.MoveTo(obj.transform, toPosition, duration, Vector3Easing.EaseTypeEnum.EaseOutQuad));

        Destroy(obj);
    }

    private IEnumerator pulseDust(float duration) {
        Vector3 baseAngle = transform.eulerAngles;
        while (duration > 0.0f) {
            // The integer overload gives a whole-degree tilt from -10 to 9.
            DustParticle.transform.eulerAngles = baseAngle + new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-10, 10));

            float pulseDuration = UnityEngine.Random.Range(0.15f, 0.25f);
            DustParticle.emit = true;
            yield return new WaitForSeconds(pulseDuration);
            DustParticle.emit = false;

            float delayDuration = UnityEngine.Random.Range(0.25f, 0.35f);
            yield return new WaitForSeconds(delayDuration);
            duration -= pulseDuration + delayDuration;
        }
        // Restores the emitter rotation after the last pulse.
        DustParticle.transform.eulerAngles = baseAngle;
    }
}
