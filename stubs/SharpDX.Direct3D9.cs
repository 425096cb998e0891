// Stand-in for the SharpDX.Direct3D9 device API, which no registry serves: no device is driven.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpDX.Direct3D9
{
    /// <summary>
    /// Keeps Direct3D9 data in memory, where SharpDX drives a device: buffers are byte arrays,
    /// FromFile reads text, SetValue fills Values by handle name.
    /// </summary>
    public enum PrimitiveType
    {
        TriangleList,
        LineList
    }

    public class Device
    {
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(Device device)
        {
        }
    }

    public class VertexBuffer
    {
        public VertexBuffer(int size)
        {
            Data = new byte[size];
        }

        public byte[] Data { get; }
    }

    public class IndexBuffer
    {
        public IndexBuffer(int size)
        {
            Data = new byte[size];
        }

        public byte[] Data { get; }
    }

    public class EffectHandle : IDisposable
    {
        public EffectHandle(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void Dispose()
        {
        }
    }

    public class Effect
    {
        public Effect(string source)
        {
            Source = source;
        }

        public string Source { get; }

        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public static Effect FromFile(Device device, string fileName)
        {
            return new Effect(File.ReadAllText(fileName));
        }

        public void SetValue<T>(EffectHandle parameter, T value)
        {
            Values[parameter.Name] = value;
        }
    }
}
