using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace Clayoo.Tests
{
    /// <summary>
    /// Solves a Clayoo component from right behind its licence check: the steps its SolveInstance
    /// takes once CheckLicense passes (reset, read, check, compute, output), on each pass of the
    /// Grasshopper host's data access over the component's inputs.
    /// </summary>
    internal static class ComponentSolver
    {
        /// <summary>
        /// Inputs are given as name (or nickname) and value pairs; a value that is a list gives a
        /// list of items, the inputs not named keep their defaults. Gives false when a step stops
        /// the solve (the last pass counts).
        /// </summary>
        public static bool Solve(GH_Component component, params object[] inputs)
        {
            component.CollectData();
            component.ClearRuntimeMessages();
            foreach (IGH_Param output in component.Params.Output) output.ClearData();
            for (int i = 0; i < inputs.Length; i += 2)
            {
                string name = (string)inputs[i];
                IGH_Param param = component.Params.Input.First(p => p.Name == name || p.NickName == name);
                param.ClearData();
                IEnumerable values = inputs[i + 1] is IList list ? list : new[] { inputs[i + 1] };
                foreach (object value in values) param.AddVolatileData(new GH_Path(0), param.VolatileDataCount, value);
            }
            Type iteratorType = typeof(GH_Component).Assembly.GetType("Grasshopper.Kernel.GH_StructureIterator");
            object access = Activator.CreateInstance(iteratorType, component);
            bool solved = false;
            while ((bool)iteratorType.GetMethod("Next").Invoke(access, null))
            {
                Step(component, "InitializeInputParameters");
                solved = (bool)Step(component, "GetInputParameters", access) && (bool)Step(component, "CheckInputParameters")
                    && (bool)Step(component, "ComputeInstance");
                if (solved) Step(component, "SetOutputParameters", access);
            }
            return solved;
        }

        private static object Step(GH_Component component, string name, params object[] args)
        {
            try
            {
                return component.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
