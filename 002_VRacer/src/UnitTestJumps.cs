/*
 * Pressing J spawns the prefab on the track as a tilted, scaled ramp 20 segments ahead of the main
 * bike's nearest segment. It then attaches PhysicsMeshWithSmoothNormals to every child
 * MeshCollider.
 */
using UnityEngine;

public class UnitTestJumps : MonoBehaviour
{
    public GameObject prefab;
    public Vector3 scale = new Vector3(10, 1, 20);
    public float angle = 30;

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.J))
        {
            // The ramp is placed 20 segments ahead of the bike's nearest segment.
            int segment = Globals.Track.NearestTrackSegment(Globals.MainBike.transform.position, -1) + 20;

            Vector3 pos1 = Globals.Track.TrackInfo.Center(segment);
            // Two segments further on sets the direction the ramp faces.
            Vector3 pos2 = Globals.Track.TrackInfo.Center(segment + 2);

            GameObject instance = Instantiate(prefab);
            instance.layer = LayerMask.NameToLayer("Track");
            instance.transform.position = pos1;
            // The up vector is perpendicular to both the track direction and the right border
            // direction.
            instance.transform.LookAt(pos2, Vector3.Cross(pos2 - pos1, Globals.Track.TrackInfo.RightBorderDirection(segment)).normalized);
            // This pitches the ramp about its own x axis by angle degrees.
            instance.transform.Rotate(angle, 0, 0, Space.Self);
            instance.transform.localScale = scale;

            MeshCollider[] colliders = instance.GetComponentsInChildren<MeshCollider>();
            foreach (MeshCollider collider in colliders)
            {
                collider.gameObject.AddComponent<PhysicsMeshWithSmoothNormals>();
            }

        }
    }

}
