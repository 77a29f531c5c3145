/*
 * Component on the organizations prefab carrying the options and organization list.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrganizationsHolder: MonoBehaviour
{
    public OrganizationManager.Options options;
    public List<Organization> organizations;
}
