using UnityEngine;

/// <summary>
/// Names the bank a town's bank building stands for.
/// </summary>
public class BankHolder : MonoBehaviour
{
    public BankContext context;
}
