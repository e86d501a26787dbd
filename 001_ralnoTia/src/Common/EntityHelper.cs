/*
 * Gathers the concrete classes whose namespace equals the given one, scanning only assemblies
 * already loaded into the current domain and skipping any whose full name starts with "System" or
 * "Microsoft".
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ralnoTia.Common
{
    public static class EntityHelper
    {
        public static List<Type> GetAllEntityTypes(string targetNamespace)
        {
            List<Type> entityTypes = new List<Type>();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                // 确保只扫描自定义程序集
                if (assembly.FullName.StartsWith("System") || assembly.FullName.StartsWith("Microsoft"))
                    continue;

                var types = assembly.GetTypes();
                // The namespace match is exact, so for "A.Entity" a class in "A.Entity.Common" is
                // left out.
                foreach (var type in types)
                {
                    // 确保只选择类（排除接口、枚举、结构体等）
                    if (type.IsClass && type.IsAbstract == false)
                    {
                        // 检查是否属于指定的命名空间
                        if (type.Namespace == targetNamespace)
                        {
                            entityTypes.Add(type);
                        }
                    }
                }
            }

            return entityTypes;
        }
    }
}
