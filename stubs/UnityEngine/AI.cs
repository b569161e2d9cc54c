// Plain stand-in for Unity navigation (UnityEngine.AI): an agent that walks straight to its destination, no mesh.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        Vector3 target;
        bool hasPath;

        /// <summary>
        /// Always true; the agent then walks straight over the horizontal plane instead of planning
        /// a path on a NavMesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = true;
            return true;
        }

        void Update()
        {
            if (!hasPath)
            {
                return;
            }
            Vector3 delta = target - transform.position;
            delta.y = 0;
            float dist = delta.magnitude;
            if (dist <= stoppingDistance || dist < 1e-4f)
            {
                return;
            }
            Vector3 dir = delta / dist;
            transform.position += dir * Mathf.Min(speed * Time.deltaTime, dist - stoppingDistance);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), angularSpeed * Time.deltaTime);
        }
    }
}
