/*
 * Deep-copies any object graph by reflection. The public extension starts a walk with an
 * identity-keyed map from originals to their copies. The private DeepClone fills that map before
 * recursing into array elements or fields, so shared references stay shared and cycles end at an
 * existing copy. Strings, arrays, primitives and other objects each take their own branch.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

public static class Clonner {
    /// <summary>
    /// Open-instance delegate to the protected object.MemberwiseClone, which can't be called on
    /// other objects directly. The delegate's argument is the instance that gets copied shallowly.
    /// </summary>
    private static readonly Func<object, object> MemberwiseClone = (Func<object, object>) Delegate.CreateDelegate(typeof(Func<object, object>), typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic));

    public static object DeepClone(this object obj) {
        return DeepClone(obj, new Dictionary<object, object>(ReferenceComparer.Instance));
    }

    /// <summary>
    /// Compares by reference and hashes with RuntimeHelpers.GetHashCode, so types that override
    /// Equals or GetHashCode are still told apart by identity.
    /// </summary>
    private sealed class ReferenceComparer : IEqualityComparer<object> {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        bool IEqualityComparer<object>.Equals(object x, object y) {
            return ReferenceEquals(x, y);
        }

        int IEqualityComparer<object>.GetHashCode(object o) {
            return RuntimeHelpers.GetHashCode(o);
        }
    }

    private static object DeepClone(object obj, Dictionary<object, object> visited) {
        if (ReferenceEquals(obj, null)) {
            return null;
        }

        object cached;
        // An object already met returns its existing copy, which is how cycles end.
        if (visited.TryGetValue(obj, out cached)) {
            return cached;
        }

        if (obj is string) {
            // Strings get a new instance but are not recorded, so two references to one string
            // become two separate copies.
            return string.Copy(obj as string);
        }

        if (obj is Array) {
            // Array.Clone gives a shallow copy whose elements are then replaced in place by their
            // deep copies. The copy is recorded before the loops, so elements that point back at
            // the array receive this copy.
            Array arrayObj = (obj as Array).Clone() as Array;
            if (arrayObj == null) {
                return null;
            }

            visited[obj] = arrayObj;
            // Only ranks one to three are walked; arrays of higher rank keep the shallow copy's
            // elements. Each loop runs from the lower bound to the upper bound plus one, so arrays
            // with a non-zero lower bound are covered.
            switch (arrayObj.Rank) {
            case 1:
                int lb0 = arrayObj.GetLowerBound(0);
                for (int len0 = arrayObj.GetUpperBound(0) + 1, i = lb0; i < len0; ++i) {
                    arrayObj.SetValue(DeepClone(arrayObj.GetValue(i), visited), i);
                }

                break;
            case 2:
                int lb0_2 = arrayObj.GetLowerBound(0);
                int len0_2 = arrayObj.GetUpperBound(0) + 1;
                int lb1_2 = arrayObj.GetLowerBound(1);
                int len1 = arrayObj.GetUpperBound(1) + 1;
                for (int i = lb0_2; i < len0_2; ++i) {
                    for (int j = lb1_2; j < len1; ++j) {
                        arrayObj.SetValue(DeepClone(arrayObj.GetValue(i, j), visited), i, j);
                    }
                }

                break;
            case 3:
                int lb0_3 = arrayObj.GetLowerBound(0);
                int len0_3 = arrayObj.GetUpperBound(0) + 1;
                int lb1_3 = arrayObj.GetLowerBound(1);
                int len1_3 = arrayObj.GetUpperBound(1) + 1;
                int lb2_3 = arrayObj.GetLowerBound(2);
                int len2_3 = arrayObj.GetUpperBound(2) + 1;

                for (int i = lb0_3; i < len0_3; ++i) {
                    for (int j = lb1_3; j < len1_3; ++j) {
                        for (int k = lb2_3; k < len2_3; ++k) {
                            arrayObj.SetValue(DeepClone(arrayObj.GetValue(i, j, k), visited), i, j, k);
                        }
                    }
                }

                break;
            }

            return arrayObj;
        }

        Type objType = obj.GetType();
        // Boxed primitives are immutable values and are returned as they are.
        if (objType.IsPrimitive) {
            return obj;
        }

        object result = MemberwiseClone(obj);
        visited[obj] = result;
        // Walks the type and each base type with DeclaredOnly, so private fields of base classes
        // are reached too. After the shallow copy each field still holds the original's reference,
        // which is swapped for its deep copy.
        for (Type type = objType; type != null; type = type.BaseType) {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | 
 BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
                field.SetValue(result, DeepClone(field.GetValue(result), visited));
            }
        }

        return result;
    }
}
