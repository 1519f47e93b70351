// Stand-in for XNA Game Studio 3.1's content pipeline (Microsoft.Xna.Framework.Content). Assets
// are read from Content/ beside the program: a texture from asset.png (a blank placeholder; its
// size from the PNG header), an effect from asset.fx (declarations only), a model from asset.xml
// (bones, meshes naming their effect, optional XSI animation clips, which become its Tag). Any
// other asset is asset.xml, turned into what the pipeline writes for it (an Int32 byte count, then
// the text serialized as a string by BinaryFormatter) and read by the game's own ContentTypeReader.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using XSIXNARuntime;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public sealed class ContentReader : BinaryReader
    {
        public ContentReader(Stream input) : base(input) { }
    }

    public abstract class ContentTypeReader<T>
    {
        protected abstract T Read(ContentReader input, T existingInstance);

        internal T Read(ContentReader input)
        {
            return Read(input, default(T));
        }
    }

    public class ContentManager
    {
        Dictionary<string, object> loaded = new Dictionary<string, object>();

        public string RootDirectory { get; set; } = "";

        internal ContentManager() { }

        /// <summary>One instance per asset name; '\' and '/' both separate folders.</summary>
        public T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            if (!loaded.TryGetValue(name, out object asset))
            {
                if (typeof(T) == typeof(Texture2D)) asset = ReadTexture(AssetFile(name, ".png"));
                else if (typeof(T) == typeof(Effect)) asset = ReadEffect(name);
                else if (typeof(T) == typeof(Model)) asset = ReadModel(AssetFile(name, ".xml"));
                else asset = ReadThroughGameReader<T>(File.ReadAllText(AssetFile(name, ".xml")));
                loaded.Add(name, asset);
            }
            return (T)asset;
        }

        string AssetFile(string name, string extension)
        {
            string file = Path.Combine(AppContext.BaseDirectory, RootDirectory, name + extension);
            if (!File.Exists(file))
                throw new ContentLoadException("Error loading \"" + name + "\". File not found.");
            return file;
        }

        static Texture2D ReadTexture(string file)
        {
            byte[] header = new byte[24];
            using (FileStream stream = File.OpenRead(file)) stream.ReadExactly(header);
            return new Texture2D(BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)),
                                 BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)));
        }

        Effect ReadEffect(string name)
        {
            return new Effect(File.ReadAllText(AssetFile(name, ".fx")));
        }

        Model ReadModel(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            Model model = new Model();
            XSIAnimationData animation = new XSIAnimationData();
            foreach (XmlElement node in document.DocumentElement.SelectNodes("bone"))
            {
                ModelBone bone = new ModelBone { Name = node.GetAttribute("name"), Index = model.Bones.Count };
                bone.Parent = model.Bones.Find(parent => parent.Name == node.GetAttribute("parent"));
                if (node.InnerText.Trim().Length > 0) bone.Transform = ReadMatrix(node.InnerText);
                if (node.GetAttribute("skin") == "true") animation.SkinBoneNames.Add(bone.Name);
                model.Bones.Add(bone);
            }
            foreach (XmlElement node in document.DocumentElement.SelectNodes("mesh"))
            {
                ModelMesh mesh = new ModelMesh();
                // Every mesh has an effect of its own, as the pipeline builds them.
                mesh.Effects.Add(ReadEffect(node.GetAttribute("effect")));
                model.Meshes.Add(mesh);
            }
            foreach (XmlElement node in document.DocumentElement.SelectNodes("clip"))
            {
                XSIAnimationContent clip = new XSIAnimationContent();
                clip.Loop = node.GetAttribute("loop") == "true";
                clip.Duration = ReadMilliseconds(node.GetAttribute("duration"));
                foreach (XmlElement channelNode in node.SelectNodes("channel"))
                {
                    XSIAnimationChannel channel = new XSIAnimationChannel();
                    foreach (XmlElement key in channelNode.SelectNodes("key"))
                        channel.Keys.Add(ReadMilliseconds(key.GetAttribute("time")), ReadMatrix(key.InnerText));
                    clip.Channels.Add(channelNode.GetAttribute("bone"), channel);
                }
                animation.RuntimeAnimationContentDictionary.Add(node.GetAttribute("name"), clip);
            }
            if (animation.RuntimeAnimationContentDictionary.Count > 0) model.Tag = animation;
            return model;
        }

        static TimeSpan ReadMilliseconds(string text)
        {
            return TimeSpan.FromMilliseconds(double.Parse(text, CultureInfo.InvariantCulture));
        }

        /// <summary>Sixteen numbers, row by row (M11 to M44).</summary>
        static Matrix ReadMatrix(string text)
        {
            float[] values = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                                 .Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
            return MemoryMarshal.Cast<float, Matrix>(values)[0];
        }

        static T ReadThroughGameReader<T>(string text)
        {
            MemoryStream payload = new MemoryStream();
            new BinaryFormatter().Serialize(payload, text);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((int)payload.Length);
            writer.Write(payload.ToArray());
            stream.Position = 0;

            // The game's reader is a public class in an assembly built against this one.
            string framework = typeof(ContentManager).Assembly.GetName().Name;
            Type readerType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.GetReferencedAssemblies().Any(reference => reference.Name == framework))
                .SelectMany(assembly => assembly.GetTypes())
                .First(type => type.IsPublic && !type.IsAbstract && typeof(ContentTypeReader<T>).IsAssignableFrom(type));
            return ((ContentTypeReader<T>)Activator.CreateInstance(readerType)).Read(new ContentReader(stream));
        }
    }
}
