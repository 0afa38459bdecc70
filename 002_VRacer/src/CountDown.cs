/*
 * Runs the race-start countdown and the final-lap finish marker, which share one dissolve
 * material. Awake hides the items and places the object at the track start turned to face back.
 * The Start coroutine waits, announces Go, and slides each start item in along local Z with a
 * haptic pulse, then makes the finish marker the active target for lap events. LateUpdate
 * dissolves the active item by its depth in front of the camera.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Meltetor.VR;

public class CountDown : MonoBehaviour
{
    public MeshRenderer[] startItems;
    public Meltetor.VR.Haptics.Event[] haptics;
    public MeshRenderer finish;
    public Light startLight;
    public AnimationCurve speed;
    public float translationTime;
    public float distanceFromStart;
    public Vector4 dissolveDistance;
    private Transform _active;
    private Material _dissolve;
    public static float waitTime = 4.5f;

    void Awake()
    {
        // One instanced copy of the material is shared by the finish and every start item, so a
        // single _Dis value drives whichever one is visible; OnDestroy destroys the copy.
        _dissolve = Instantiate(finish.sharedMaterial);
        finish.sharedMaterial = _dissolve;
        foreach (var item in startItems)
        {
            item.gameObject.SetActive(false);
            item.sharedMaterial = _dissolve;
        }
        finish.gameObject.SetActive(false);
        startLight.gameObject.SetActive(false);

        if (Globals.MainBike && JMonoSingleton<GameManager>.Instance)
        {
            JMonoSingleton<GameManager>.Instance.OnPlayerStopRacing += Dispose;
        }

        Light[] lights = Object.FindObjectsOfType<Light>();
        foreach (var light in lights)
        {
            if (light != startLight)
            {
                // Clears the start light's layer bit from every other light found at Awake, so
                // objects on that layer are not lit by those lights.
                light.cullingMask &= ~(1 << startLight.gameObject.layer);
            }
        }

        transform.position = Globals.Track.startPosition.position;
        transform.rotation = Globals.Track.startPosition.rotation;
        transform.Rotate(0f, 180f, 0f, Space.Self);
    }

    private void Dispose()
    {
        if (Globals.MainBike && JMonoSingleton<GameManager>.Instance)
        {
            Globals.MainBike.progress.OnNewLap -= ShowFinish;
            JMonoSingleton<GameManager>.Instance.OnPlayerStopRacing -= Dispose;
        }
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        Destroy(_dissolve);
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(translationTime);

        if (Globals.MainBike)
        {
            Globals.MainBike.Announce(AnnounceEvent.Go, false);
        }

        int index = 0;
        foreach (var mr in startItems)
        {
            // haptics is indexed in step with startItems, so it needs at least as many entries.
            Haptics.Instance.PlayOneShot(haptics[index++]);
            _active = mr.transform;
            mr.gameObject.SetActive(true);
            startLight.gameObject.SetActive(true);
            float t = 0f;
            while (t < translationTime)
            {
                t += Time.deltaTime;
                Vector3 localPosition = mr.transform.localPosition;
                // If speed rises from 0 to 1, z moves from -distanceFromStart to 0. For example,
                // distance 10 with speed 0.5 at the midpoint gives z = -5.
                localPosition.z = -distanceFromStart * (1f - speed.Evaluate(t / translationTime));
                mr.transform.localPosition = localPosition;
                yield return Globals.waitForEndOfFrame;
            }
            mr.gameObject.SetActive(false);
        }

        startLight.gameObject.SetActive(false);

        _active = finish.transform;
        if (Globals.MainBike)
        {
            Globals.MainBike.progress.OnNewLap += ShowFinish;
        }
    }

    private void ShowFinish(int currentLap, int lapCount)
    {
        // Acts on the lap event where currentLap equals lapCount - 1, for example 2 of 3. It
        // announces the final lap and shows the finish and light three seconds later.
        if (currentLap == lapCount - 1)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(3.0f);
            sequence.AppendCallback(() =>
            {
                if (startLight)
                {
                    startLight.gameObject.SetActive(currentLap == lapCount - 1);
                }
                if(finish)
                {
                    finish.gameObject.SetActive(currentLap == lapCount - 1);
                }
            });
            Globals.MainBike.Announce(AnnounceEvent.FinalLap, false);
        }
    }

    private void LateUpdate()
    {
        if (_active != null)
        {
            float dis = Globals.Camera.transform.InverseTransformPoint(_active.position).z;
            float value = 0f;
            // With x < y < z < w, the item fades in between x and y, is fully shown between y and
            // z, fades out between z and w, and is hidden outside. For example, x = 2, y = 4 and
            // depth 3 give value 0.5 and _Dis 0.5.
            if (dis > dissolveDistance.x && dis < dissolveDistance.w)
            {
                if (dis < dissolveDistance.y)
                {
                    value = (dis - dissolveDistance.x) / (dissolveDistance.y - dissolveDistance.x);
                }
                else if (dis > dissolveDistance.z)
                {
                    value = (dis - dissolveDistance.w) / (dissolveDistance.z - dissolveDistance.w);
                }
                else
                {
                    value = 1f;
                }
            }
            _dissolve.SetFloat("_Dis", 1f - value);
        }
    }
}
