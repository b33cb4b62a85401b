/*
 * Holds a camera position and an aim vector, set to fixed defaults at construction, and exposes
 * both through plain get/set properties; nothing here reads input or derives one vector from the
 * other.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PixelAnimator3d
{
    public class CameraController
    {
        Vector3 m_camPos;
        Vector3 m_camAim;
        public CameraController()
        {
            m_camPos = new Vector3(0.5f, 0.5f, 0.5f);
            // LookVec returns this vector as stored, so its length is not normalized here.
            m_camAim = new Vector3(30.0f, 0.0f, 0.0f);
        }
        public Vector3 LookVec
        {
            get
            {
                return m_camAim;
            }
            set
            {
                m_camAim = value;
            }
        }
        public Vector3 CamPos
        {
            get
            {
                return m_camPos;
            }
            set
            {
                m_camPos = value;
            }
        }
    }
}
