/*
 * Scatters a list of part transforms to random poses and animates them back to the local poses
 * they held before the first scatter. BreakTheStructure records those poses into structureData by
 * index, so bettlePart and structureData must keep the same length and order. animationIndex holds
 * the next part for AnimateNextPart, which starts parts in parallel. AnimateFullReconstruction
 * instead scatters everything and then rebuilds the parts one after another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BettleAnimation : MonoBehaviour
{

    public struct PositionAndRotation
    {
        public Vector3 localPosition; public Quaternion localRotation;
    }

    public List<Transform> bettlePart;
    public List<PositionAndRotation> structureData;
    public int animationIndex;

    private void Start()
    {
        BreakTheStructure();
    }

    [ContextMenu("Remove Empty Mesh")]
    private void RemoveEmptyMesh()
    {
        // Walks backward so that RemoveAt does not shift parts that are still to be checked; every
        // part needs a MeshFilter with a mesh assigned.
        for (int i = bettlePart.Count - 1; i >= 0; i--)
        {
            MeshFilter f = bettlePart[i].GetComponent<MeshFilter>();
            if (f.sharedMesh.vertexCount < 3)
            {
                Debug.Log("Removing " + f.name);
                DestroyImmediate(f.gameObject);
                bettlePart.RemoveAt(i);
            }
        }
    }

    public IEnumerator AnimateFullReconstruction()
    {
        BreakTheStructure();
        yield return null;
        // Each part's coroutine is awaited, so a part starts moving only when the one before it
        // has landed.
        for (int i = 0; i < bettlePart.Count; i++)
        {
            yield return AnimatePartCoroutine(i);
        }
    }

    public void AnimateNextPart(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            // The parts started here move at the same time; indexes past the last part are ignored
            // by AnimatePartCoroutine, but animationIndex keeps counting up.
            StartCoroutine(AnimatePartCoroutine(animationIndex++));
        }
    }

    public IEnumerator AnimatePartCoroutine(int i)
    {
        Debug.Log(bettlePart.Count + "    " + i);
        if (bettlePart.Count > i)
        {
            Transform t = bettlePart[i];
            PositionAndRotation target = structureData[i];

            float duration = 0.5f;
            float timer = 0f;
            float interpolation = 0;
            timer += Time.deltaTime;
            while (timer < duration)
            {
                interpolation = timer / duration;
                // Lerps from the current pose rather than the start pose, with a fraction that
                // grows every frame, so a part moves fast at first and then slows down; at
                // interpolation 0.5 it covers half of the remaining distance in that frame.
                t.localPosition = Vector3.Lerp(t.localPosition, target.localPosition, interpolation);
                t.localRotation = Quaternion.Slerp(t.localRotation, target.localRotation, interpolation);
                yield return true;
                timer += Time.deltaTime;
            }
            // The loop stops before the fraction reaches 1, so the exact target is set here.
            t.localPosition = target.localPosition;
            t.localRotation = target.localRotation;
        }
    }

    private void BreakTheStructure()
    {
        // The authored poses are captured once, so breaking a partly scattered beetle again keeps
        // them as the targets.
        bool captured = structureData != null && structureData.Count == bettlePart.Count;
        if (!captured)
        {
            structureData = new List<PositionAndRotation>();
        }
        for (int i = 0; i < bettlePart.Count; i++)
        {
            Transform t = bettlePart[i];
            PositionAndRotation pr = new PositionAndRotation();
            pr.localPosition = t.localPosition;
            pr.localRotation = t.localRotation;
            // Random position within 10 units of the parent's origin, with a random facing.
            t.localPosition = UnityEngine.Random.insideUnitSphere * 10f;
            t.localRotation = Quaternion.LookRotation(UnityEngine.Random.onUnitSphere);
            if (!captured)
            {
                structureData.Add(pr);
            }
        }
        // Resets so that the next AnimateNextPart starts again from part 0.
        animationIndex = 0;
    }
}
