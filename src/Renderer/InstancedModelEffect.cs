using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// The InstancedModel effect (Content/InstancedModel.glsl). MonoGame uploads nothing for struct
    /// parameters, so before each pass the members of "light" that GeometricPrimitive sets are
    /// copied into the plain parameters the shaders read.
    /// </summary>
    public class InstancedModelEffect : Effect
    {
        /// <summary>
        /// Creates the effect from MGFX bytes.
        /// </summary>
        public InstancedModelEffect(GraphicsDevice device, byte[] effectCode, int index, int count)
            : base(device, effectCode, index, count)
        {
        }

        /// <summary>
        /// Copies light.position, color, falloff and range into lightPosition, lightColor,
        /// lightFalloff and lightRange.
        /// </summary>
        protected override void OnApply()
        {
            EffectParameterCollection light = Parameters["light"].StructureMembers;
            Parameters["lightPosition"].SetValue(light["position"].GetValueVector4());
            Parameters["lightColor"].SetValue(light["color"].GetValueVector4());
            Parameters["lightFalloff"].SetValue(light["falloff"].GetValueSingle());
            Parameters["lightRange"].SetValue(light["range"].GetValueSingle());
        }
    }

    /// <summary>
    /// Content reader that InstancedModel.xnb names (tools/make_effect.py writes it), so
    /// Content.Load&lt;Effect&gt;("InstancedModel") returns an InstancedModelEffect.
    /// </summary>
    public class InstancedModelEffectReader : ContentTypeReader<Effect>
    {
        /// <summary>
        /// Reads the MGFX bytes and builds the effect on the content manager's device.
        /// </summary>
        protected override Effect Read(ContentReader input, Effect existingInstance)
        {
            int length = input.ReadInt32();
            byte[] code = input.ReadBytes(length);
            IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            InstancedModelEffect effect = new InstancedModelEffect(service.GraphicsDevice, code, 0, length);
            effect.Name = input.AssetName;
            return effect;
        }
    }
}
