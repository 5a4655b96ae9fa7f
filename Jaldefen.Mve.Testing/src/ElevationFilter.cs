/*
 * Adds a per-point value from 0 to 1 that gives each point's position along one coordinate axis,
 * between the mesh bounding box limits. Execute reads the Mesh input, attaches these values as a
 * point attribute on a shallow copy and outputs that copy. Connect logs each incoming connection
 * and accepts it.
 */
using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Mve.Testing {
    public class ElevationFilter : Module {
        /// <summary>
        /// Coordinate index used on each Point3D and on the bounding box corners.
        /// </summary>
        internal int axis = 0;

        public ElevationFilter() {
            AddInPort("Mesh", typeof(Mesh));
            AddOutPort("Mesh", typeof(Mesh));
            OnConnectEvent += new ConnectCallBack(Connect);
        }

        public override void Execute() {
            Mesh oldMesh = (Mesh)GetInput("Mesh");
            if (oldMesh.Points.ElemType != typeof(Point3D))
                throw new MveException("Only Point3D are allowed in ElevationFilter.");
            Mesh newMesh = oldMesh.ShallowCopy();
            UniformDataArray scal = new UniformDataArray(typeof(Scalar), oldMesh.Points.Count);
            double min = oldMesh.BoundingBox.MinPoint[axis];
            double max = oldMesh.BoundingBox.MaxPoint[axis];
            // Example: with min 2 and max 6, a point at 5 gets (5 - 2) / 4 = 0.75. If all points
            // share that coordinate, dif is 0 and each value is 0/0, which is NaN.
            double dif = max - min;
            for (int i = 0; i < oldMesh.Points.Count; i++)
                scal[i] = new Scalar((((Point3D)oldMesh.Points[i])[axis] - min) / dif);
            newMesh.AddPointAttrs(typeof(Scalar).Name, scal);
            SetOutput("Mesh", newMesh);
        }

        private void Connect(object source, OutPort portFrom, InPort portTo, out bool allowed) {
            Console.WriteLine("Someone from module " + portFrom.Owner.Name + " is trying to connect on port " +
                portTo.Name + " in module " + Name + ".");
            // Every connection is allowed; the callback only logs it.
            allowed = true;
        }

        public override ModuleSetup InvokeSetup() {
            return new ElevationSetup(this);
        }
    }
}
