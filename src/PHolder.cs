/*
 * Unity component that lets a scene object carry a Person reference.
 */
using UnityEngine;

public class PHolder : MonoBehaviour 
{
  public Person person;
}
