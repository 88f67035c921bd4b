/*
 * Declares an empty MonoBehaviour in the MCPP namespace, with no members.
 */
using UnityEngine;

namespace MCPP {
	public class IOSPlugin: MonoBehaviour {
	}
}
