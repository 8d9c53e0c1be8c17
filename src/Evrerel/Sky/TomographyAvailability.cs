/*
 * Maps Device.Quality to tomography features. Any tomography needs quality 2 or more, while the
 * full grid mesh and the full-size texture need more than 2.
 */
namespace Evrerel.Sky
{
  public class TomographyAvailability
  {
	  public static bool SupportFullTomographyGrid
	  {
			get
			{
        return Device.Quality > 2;
			}
	  }

	  public static bool SupportFullTomographyTexture
	  {
			get
			{
        return Device.Quality> 2;
			}
	  }

	  public static bool SupportTomography
	  {
			get
			{
        return Device.Quality >= 2;
			}
	  }
  }
}
