/*
 * Node subclass whose only added member is an empty Start method.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class CustomerNode : Node
    {
        void Start()
        {
        }

    }
}
