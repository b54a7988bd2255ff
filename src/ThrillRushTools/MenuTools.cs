/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace ThrillRushTools
{
  public class MenuTools : MonoBehaviour
  {
  }
}
