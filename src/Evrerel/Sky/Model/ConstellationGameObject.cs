namespace Evrerel.Sky {
    // Nothing draws a constellation's picture (its StarGraph draws its figure); what is left is the
    // scale Constellation.RadiusInScene reads.
    public class ConstellationGameObject {
        // Scene size of a constellation of scale 1 at MagicDistance.
        public static float MagicScaleMultiplyier = 10.0f;
    }
}
