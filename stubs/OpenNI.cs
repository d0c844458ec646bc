// Stand-in for the OpenNI SDK and its depth sensor (a device): it plays a recording of 8-bit grey
// PNG frames (grey g is a depth of g*16 mm, 0 no reading) named by the config's <Recording file=.../>.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

namespace OpenNI
{
    public enum NodeType { Depth, Image }

    public struct Point3D
    {
        public float X, Y, Z;

        public Point3D(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }
    }

    public class ProductionNode { }

    public class ScriptNode : ProductionNode { }

    public class MirrorCapability
    {
        internal bool mirrored;

        public void SetMirror(bool mirror)
        {
            mirrored = mirror;
        }
    }

    public class Generator : ProductionNode
    {
        internal bool generating;

        public MirrorCapability MirrorCapability { get; } = new MirrorCapability();

        public void StartGenerating()
        {
            generating = true;
        }
    }

    public class ImageGenerator : Generator { }

    public class DepthGenerator : Generator
    {
        readonly Context context;

        internal DepthGenerator(Context context)
        {
            this.context = context;
        }

        /// <summary>The current frame, flipped left to right when mirrored; null before the first one.</summary>
        public DepthMetaData GetMetaData()
        {
            if (!generating || context.FrameID == 0)
            {
                return null;
            }
            ushort[] frame = context.CurrentFrame();
            ushort[] depth = new ushort[frame.Length];
            for (int i = 0; i < depth.Length; i++)
            {
                int x = i % Context.XRes;
                depth[i] = frame[MirrorCapability.mirrored ? i - x + Context.XRes - 1 - x : i];
            }
            return new DepthMetaData(Context.XRes, Context.YRes, context.FrameID, depth);
        }
    }

    public class DepthMetaData
    {
        readonly ushort[] depth;

        public DepthMetaData(int xRes, int yRes, int frameId, ushort[] depth)
        {
            XRes = xRes; YRes = yRes; FrameID = frameId; this.depth = depth;
        }

        public int XRes { get; }
        public int YRes { get; }
        public int FrameID { get; }

        /// <summary>Depth in millimetres, 0 where there is no reading.</summary>
        public ushort this[int x, int y]
        {
            get { return depth[y * XRes + x]; }
        }
    }

    public class Context
    {
        internal const int XRes = 640, YRes = 480;

        readonly List<ushort[]> frames = new List<ushort[]>();
        readonly Dictionary<NodeType, ProductionNode> nodes = new Dictionary<NodeType, ProductionNode>();

        internal int FrameID { get; private set; }

        public static Context CreateFromXmlFile(string file, out ScriptNode scriptNode)
        {
            XmlDocument config = new XmlDocument();
            using (FileStream stream = new FileStream(file, FileMode.Open))
            {
                config.Load(stream);
            }
            XmlElement recording = (XmlElement)config.SelectSingleNode("//Recording");
            string path = Path.Combine(Path.GetDirectoryName(file), recording.GetAttribute("file"));
            Context context = new Context();
            foreach (string png in Directory.Exists(path) ? Directory.GetFiles(path, "*.png").OrderBy(f => f).ToArray() : new[] { path })
            {
                context.frames.Add(ReadFrame(png));
            }
            scriptNode = new ScriptNode();
            return context;
        }

        static ushort[] ReadFrame(string png)
        {
            using (Bitmap bitmap = new Bitmap(png))
            {
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, XRes, YRes), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                int[] argb = new int[XRes * YRes];
                Marshal.Copy(bits.Scan0, argb, 0, argb.Length);
                bitmap.UnlockBits(bits);
                return argb.Select(p => (ushort)((p & 0xFF) * 16)).ToArray();
            }
        }

        internal ushort[] CurrentFrame()
        {
            return frames.Count == 0 ? new ushort[XRes * YRes] : frames[(FrameID - 1) % frames.Count];
        }

        public ProductionNode FindExistingNode(NodeType type)
        {
            ProductionNode node;
            nodes.TryGetValue(type, out node);
            return node;
        }

        public ProductionNode CreateAnyProductionTree(NodeType type, string query)
        {
            ProductionNode node = type == NodeType.Depth ? new DepthGenerator(this) : (ProductionNode)new ImageGenerator();
            nodes[type] = node;
            return node;
        }

        /// <summary>Waits about one frame at 30 frames a second, then moves to the next frame.</summary>
        public void WaitNoneUpdateAll()
        {
            Thread.Sleep(33);
            FrameID++;
        }

        public void Release()
        {
            frames.Clear();
            nodes.Clear();
        }
    }
}
