/*
 * Empty Unity PropertyAttribute that fields can carry as a marker for editor drawing.
 */
using UnityEngine;

public class ROnlyAttribute : PropertyAttribute { }
