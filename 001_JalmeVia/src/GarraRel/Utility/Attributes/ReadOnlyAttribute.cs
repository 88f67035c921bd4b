/*
 * Empty Unity PropertyAttribute used as a marker on serialized fields.
 */
using UnityEngine;

namespace GarraRel.Utility.Attributes
{
	public class ReadOnlyAttribute : PropertyAttribute {}
}
