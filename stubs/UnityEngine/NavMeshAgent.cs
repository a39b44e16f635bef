// Plain stand-in for the Unity engine (not Unity's code): navigation walks straight to the destination.
namespace UnityEngine.AI;

public class NavMeshAgent : Behaviour
{
    public float speed = 3.5f;
    public bool isPathStale => false;
    private Vector3 _destination;

    public float remainingDistance => (_destination - transform.position).magnitude;

    public bool SetDestination(Vector3 target)
    {
        _destination = target;
        return true;
    }

    private void Update()
    {
        float step = speed * Time.deltaTime;
        transform.position = remainingDistance <= step ? _destination : transform.position + (_destination - transform.position).normalized * step;
    }
}
