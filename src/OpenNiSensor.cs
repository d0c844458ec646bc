/*
 * Wraps one OpenNI Context as a lazily created singleton, built from an XML config or, when that
 * fails, as an empty context. Depth and image generators are fetched on first request: an existing
 * node is reused, otherwise one is created and started. Update pushes any change of the public
 * Mirror flag to the generators, then refreshes all nodes. The finalizer releases the context and
 * clears the singleton.
 */
using System;
using System.Linq;

using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;

using OpenNI;

public sealed class OpenNiSensor
{
    /// <summary>
    /// Set by GetInstance on first use and cleared by the finalizer.
    /// </summary>
    static OpenNiSensor _this;
    
    Context context;
    DepthGenerator depthGenerator;
    ImageGenerator imageGenerator;

    public bool Mirror = true;
    bool _appliedMirror = true;

    MirrorCapability mirrorCap;

    // config filename
    private readonly string SAMPLE_XML_FILE = @"..\..\..\Config\SamplesConfig.xml";

    ScriptNode scriptNode;
    public string ConfigPathPrimary = "show skeleton";
    public string ConfigPathSecondary = "hide skeleton";

    public OpenNiSensor()
    {
        Console.WriteLine("Reading config from: '" + SAMPLE_XML_FILE + "'");
        try
        {
            // scriptNode receives the script node created while loading the XML.
            this.context = Context.CreateFromXmlFile(SAMPLE_XML_FILE, out scriptNode);
        }
        catch (Exception ex){
            Console.WriteLine("failed to construct context from xml~" + ex.Message);
            Console.WriteLine("manual contruct context~");
            // An empty context has no nodes, so the generators will come from
            // CreateAnyProductionTree.
            this.context = new Context();
        }

        // Mirroring is set here on the depth generator, and on the image generator when it is
        // created; _appliedMirror records the applied state so Update can tell when Mirror changes.
        mirrorCap = this.GetDepthGenerator().MirrorCapability;
        mirrorCap.SetMirror(Mirror);
        _appliedMirror = Mirror;
    }

    public static OpenNiSensor GetInstance()
    {
        if (_this == null)
        {
            _this = new OpenNiSensor();
        }
        return _this;
    }

    public static Context GetContext()
    {
        return GetInstance().context;
    }

    /// <summary>return the Depth Generator </summary>
    public DepthGenerator GetDepthGenerator()
    {
        if (depthGenerator == null)
        {
            depthGenerator = getProductionTree(NodeType.Depth) as DepthGenerator;
            depthGenerator.MirrorCapability.SetMirror(Mirror);
        }
        return depthGenerator;
    }

    public ImageGenerator GetImageGenerator()
    {
        if (imageGenerator == null)
        {
            imageGenerator = getProductionTree(NodeType.Image) as ImageGenerator;
            imageGenerator.MirrorCapability.SetMirror(Mirror);
        }
        return imageGenerator;
    }

    private ProductionNode getProductionTree(NodeType generatorType)
    {
        if (context == null)
        {
            return null;
        }

        //Check whether any find
        ProductionNode node = null;
        try
        {
            // Any exception from the lookup is ignored and treated as no existing node.
            node = context.FindExistingNode(generatorType);
        }
        catch { }
        if (node == null)
        {
            // Only newly created nodes are started; nodes found in the context are left as they
            // are.
            node = context.CreateAnyProductionTree(generatorType, null);
            Generator generator = node as Generator;
            if (generator != null)
            {
                generator.StartGenerating();
            }
        }
        return node;
    }

    public static ProductionNode GetNode(NodeType generatorType)
    {
        return GetInstance().getProductionTree(generatorType);
    }

    public void Update()
    {
        if (context == null)
        {
            return;
        }
        // Setting Mirror to false makes the next Update call SetMirror(false) on the depth
        // generator, and on the image generator if it has been created.
        if (Mirror != _appliedMirror) 
        {
            mirrorCap.SetMirror(Mirror);
            if (imageGenerator != null)
            {
                imageGenerator.MirrorCapability.SetMirror(Mirror);
            }
            _appliedMirror = Mirror;
        }
        // Updates every generator in the context without waiting for new data.
        context.WaitNoneUpdateAll();
    }

    ~OpenNiSensor()
    {
        if (context == null)
        {
            return;
        }
        else
        {
            // Clearing _this lets a later GetInstance build a fresh sensor instead of returning
            // one with a released context.
            context.Release();
            context = null;
            _this = null;
        }
    }
}
