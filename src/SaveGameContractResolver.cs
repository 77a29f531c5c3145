/*
 * Json.NET contract resolver that creates no JsonProperty for C# properties and leaves every other
 * member, such as fields, to the default resolver.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class SaveGameContractResolver : DefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        if (member.MemberType == MemberTypes.Property)
        {
            return null;
        }

        var property = base.CreateProperty(member, memberSerialization);

        return property;
    }
}
