using System;
using GarvoVan.apex;
using Xunit;

namespace GarvoVan.Tests
{
    public class CameraTests
    {
        [Fact]
        public void BuildViewMatrix_CentreRayFromTargetRunsAlongViewAxisToEye()
        {
            var camera = new LookAtCamera();
            camera._eyeX = 300.0;
            camera._eyeY = 1100.0;
            camera._eyeZ = -900.0;
            camera._targetX = 0.5;
            camera._targetY = -1.2;
            camera._targetZ = 0.8;
            var matrix = new Matrix44d();
            camera.BuildViewMatrix(matrix);

            // WaterRenderer and FloorRenderer turn a view ray (x, y, z) into _m * (x, y, z) and
            // cast it from the target, so the centre ray (0, 0, 1) must point back at the eye.
            double dx = camera._eyeX - camera._targetX;
            double dy = camera._eyeY - camera._targetY;
            double dz = camera._eyeZ - camera._targetZ;
            double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            Assert.Equal(dx / length, matrix._m[0, 2], 6);
            Assert.Equal(dy / length, matrix._m[1, 2], 6);
            Assert.Equal(dz / length, matrix._m[2, 2], 6);
        }
    }
}
