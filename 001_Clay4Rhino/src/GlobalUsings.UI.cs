// Other names the command and panel files give the kernel's classes.
global using RevolveData = ClayMeshing.RevolveParameters;
global using CurveBlend = ClayMeshing.CurveSequence;
global using CreateByCurveParameters = ClayMeshing.CurveProfile;
global using RingParameters = ClayMeshing.DivisionSettings;
global using SignetParameters = ClayMeshing.ClayProfile;
global using SignetRingModel = ClayMeshing.ClayProfile;
global using SignetRingTemplateSerializer = ClayMeshing.SignetRingSerializer;
global using OperationResult = ClayMeshing.ResultBase;
global using PipeCurveSet = ClayMeshing.MultiPipeMesher;
global using BezelParameters = ClayMeshing.PipeFrameBuilder;
