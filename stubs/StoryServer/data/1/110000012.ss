<story>
<resource name="bg04.png">iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAAAAACcgYFdAAAAC0lEQVR4nGNggAIAAAkAAftSuKkAAAAASUVORK5CYII=</resource>
<resource name="d.png">iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAAAAACcgYFdAAAAC0lEQVR4nGNggAIAAAkAAftSuKkAAAAASUVORK5CYII=</resource>
<sheet id="1">
<text backImg="bg04.png" charImgRight="d.png"><line>Which way?</line></text>
<selector><choice sheet="2">Go left</choice><choice sheet="3">Go right</choice></selector>
</sheet>
<sheet id="2"><text backImg="bg04.png"><line>The left path was quiet.</line></text></sheet>
<sheet id="3"><text backImg="bg04.png"><line>The right path was loud.</line></text></sheet>
</story>
