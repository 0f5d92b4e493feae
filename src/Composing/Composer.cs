using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WindowsSelfHealingTool.Composing.Attributes;

namespace WindowsSelfHealingTool.Composing
{
    public class Composer
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();

        public Composer()
        {
            // Commands are composed later through CommandExecutor, which needs this same composer.
            instances[typeof(Composer)] = this;
        }

        public void RegisterInstance<TContract>(TContract instance)
        {
            instances[typeof(TContract)] = instance;
        }

        public void Register<TContract, TImplementation>() where TImplementation : TContract
        {
            implementations[typeof(TContract)] = typeof(TImplementation);
        }

        public T Compose<T>()
        {
            return (T)Compose(typeof(T));
        }

        private object Compose(Type type)
        {
            object instance;
            if (instances.TryGetValue(type, out instance))
            {
                return instance;
            }
            Type implementation;
            if (implementations.TryGetValue(type, out implementation))
            {
                type = implementation;
            }
            var constructor = type.GetConstructors().Single();
            return constructor.Invoke(constructor.GetParameters().Select(parameter =>
            {
                var dependency = parameter.GetCustomAttribute<ComposerDependencyAttribute>();
                return Compose(dependency != null ? dependency.ComponentExplicitType : parameter.ParameterType);
            }).ToArray());
        }
    }
}
